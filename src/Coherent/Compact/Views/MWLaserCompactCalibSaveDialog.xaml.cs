/*
 * Modal message window with an affirmative button and an optional negative one, also used to pick
 * a power calibration model when calibration is saved. Each static Show overload builds an
 * instance through a constructor that chains to the title constructor, which hides the optional
 * parts and presets the result to Negative. It then shows the window through DialogUtil.ShowDlg
 * and returns the result left by the button handlers. The chosen model goes into the static
 * ResultCalibType, which is shared by every instance and keeps its value between dialogs.
 */
using System.Windows;
using System.Windows.Controls;

using MahApps.Metro.Controls;

using Aurora.Api.Control;
using AuroraLaser.Coherent.Compact;

namespace AuroraLaser.Coherent.Compact.Views
{
    /// <summary>
    /// Compact Laser에서 Calib 저장시 보정 모드를 선택할 수 있는 Message Box
    /// Caller에서 thread 처리를 하도록 함
    /// </summary>
    public partial class MWLaserCompactCalibSaveDialog : MetroWindow
    {
        #region UI items
        public enum Result
        {
            NAN,
            Affirmative,
            Negative
        }

        public enum Type
        {
            Affirmative,                
            AffirmativeAndNegative
        }

        private Result mResult;

        #endregion

        public string Message { get; private set; }

        public Visibility MessageVisiblility =>
            Message != null ? Visibility.Visible : Visibility.Collapsed;

        public Visibility ControlVisiblility { get; private set; }

        /* 호출 코드에서 선택된 보정타입을 읽을 수 있도록 함 */
        public static ePowerModelCalib ResultCalibType { get; private set; }

        protected MWLaserCompactCalibSaveDialog(string title, Type dlgType)
        {
            InitializeComponent();

            mTxtMessage.Visibility = Visibility.Collapsed;
            mBorderControl.Visibility = Visibility.Collapsed;
            // Because the result starts at Negative, a window closed without clicking either
            // button reports Negative.
            mResult = Result.Negative;

            if (dlgType == Type.Affirmative)
            {
                mBtnNagative.Visibility = Visibility.Collapsed;
            }

            mTxtTitle.Text = title;
        }

        protected MWLaserCompactCalibSaveDialog(string title, string message, Type dlgType) : this(title, dlgType)
        {
            mTxtMessage.Text = message;
            mTxtMessage.Visibility = Visibility.Visible;
            this.Width = 350;           // for Compact Laser Test
        }

        /// <summary>
        /// Power Calib Model을 선택할 수 있는 생성자
        /// </summary>
        protected MWLaserCompactCalibSaveDialog(string title, string message, Type dlgType, stPowerModelEnable powerModelEnableInfo) : this(title, dlgType)
        {
            mTxtMessage.Text = message;
            mTxtMessage.Visibility = Visibility.Visible;

            rbLUT.IsEnabled = powerModelEnableInfo.IsLUTEnable;
            rbLin1Seg.IsEnabled = powerModelEnableInfo.IsLin1SegEnable;
            rbLin2Seg.IsEnabled = powerModelEnableInfo.IsLin2SegEnable;

            // Preselects the most preferred enabled model in the order Lin2Seg, Lin1Seg, LUT. If
            // none is enabled, no button is checked and ResultCalibType keeps whatever value it
            // already had.
            if (rbLin2Seg.IsEnabled)
            {
                rbLin2Seg.IsChecked = true;
            }
            else if (rbLin1Seg.IsEnabled)
            {
                rbLin1Seg.IsChecked = true;
            }
            else if (rbLUT.IsEnabled)
            {
                rbLUT.IsChecked = true;
            }

            this.Width = 350;           // for Compact Laser Test
        }

        /// <summary>
        /// Hosts arbitrary content instead of text; the matching Show overload sizes the window to
        /// fit it.
        /// </summary>
        protected MWLaserCompactCalibSaveDialog(string title, ContentControl control, Type dlgType) : this(title, dlgType)
        {
            mBorderControl.Child = control;
            mBorderControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns mResult as it stands once DialogUtil.ShowDlg returns, so the answer comes from
        /// whichever click handler ran.
        /// </summary>
        private Result Show(Window parent)
        {
            DialogUtil.ShowDlg(this, parent);

            return mResult;
        }

        /// <summary>
        /// Text-only form with no model selection; it never touches ResultCalibType.
        /// </summary>
        public static Result Show(Window parent, string title, string message, Type dialogType = Type.Affirmative)
        {
            return new MWLaserCompactCalibSaveDialog(title, message, dialogType).Show(parent);
        }

        /// <summary>
        /// Calibration Mode를 선택할 수 있는 라디오버튼 포함, Compact Mini 전용
        /// </summary>
        public static Result Show(Window parent, string title, string message, Type dialogType, stPowerModelEnable powerModelEnableInfo)
        {
            return new MWLaserCompactCalibSaveDialog(title, message, dialogType, powerModelEnableInfo).Show(parent);
        }

        public static Result Show(Window parent, string title, ContentControl control, Type dialogType = Type.Affirmative)
        {
            return new MWLaserCompactCalibSaveDialog(title, control, dialogType)
            {
                SizeToContent = SizeToContent.WidthAndHeight,
            }.Show(parent);
        }

        /// <summary>
        /// Each click handler records its result before closing, so Show can read it after the
        /// window is gone.
        /// </summary>
        private void Click_Nagative(object sender, RoutedEventArgs e)
        {
            mResult = Result.Negative;
            this.Close();
        }

        private void Click_Positive(object sender, RoutedEventArgs e)
        {
            mResult = Result.Affirmative;
            this.Close();
        }

        /// <summary>
        /// Calibration Model Selector
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleCalibSelectorCheck(object sender, RoutedEventArgs e)
        {
            // Maps the radio button's Content string to the enum by comparing it with the enum
            // names. Content that matches none of them leaves ResultCalibType unchanged.
            string calibMode = (string)(sender as RadioButton).Content;

            if (calibMode == ePowerModelCalib.LUT.ToString())
            {
                ResultCalibType = ePowerModelCalib.LUT;
            }
            else if (calibMode == ePowerModelCalib.Lin1Seg.ToString())
            {
                ResultCalibType = ePowerModelCalib.Lin1Seg;
            }
            else if (calibMode == ePowerModelCalib.Lin2Seg.ToString())
            {
                ResultCalibType = ePowerModelCalib.Lin2Seg;
            }
        }
    }
}
