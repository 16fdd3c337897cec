/*
 * Shows the calibration save dialog with both buttons and model selection, after resolving the
 * title and message through ApplicationExt.FindStrToken against the current application. Only a
 * Negative result maps to false. The chosen model is read afterwards through ResultCalibType,
 * which forwards the dialog's shared static value.
 */
using System.Windows;
using System.Windows.Controls;

using Aurora;
using Aurora.Api.Control;

namespace AuroraLaser.Coherent.Compact.Views
{
    /// <summary>
    /// MWLaserCompactCalibSaveDialog를 사용하기 위한 Util Class
    /// </summary>
    public class MessageUtilLaserCompact
    {
        #region MessageDialogUtil
        /// <summary>
        /// Compact Laser는 Positive/Negative만 필요함, 보정모델 선택을 포함함.
        /// </summary>
        public static bool ShowYesNoMessageDialogWireLaserCalib(string title, string message, stPowerModelEnable powerModelEnableInfo)
        {
            string titleToken = ApplicationExt.FindStrToken(Application.Current, title);
            string msgToken = ApplicationExt.FindStrToken(Application.Current, message);

            if (MWLaserCompactCalibSaveDialog.Show(Application.Current.MainWindow, titleToken, msgToken, MWLaserCompactCalibSaveDialog.Type.AffirmativeAndNegative, powerModelEnableInfo) == MWLaserCompactCalibSaveDialog.Result.Negative)
            {
                return false;
            }
            return true;
        }

        public static ePowerModelCalib ResultCalibType { get { return MWLaserCompactCalibSaveDialog.ResultCalibType; } }

        #endregion
    }
}
