/*
 * Code-behind for the laser control panel. It binds a view model built from the environment,
 * device and recipe ids, forwards visibility changes to it, and blocks non-digit text in its text
 * boxes.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace AuroraLaser.Amplitude.Satsuma.Views
{
    /// <summary>
    /// Interaction logic for UCLaserController.xaml
    /// </summary>
    public partial class UCLaserController : UserControl
    {
        private UCLaserControllerViewModel m_ViewModel;
        public UCLaserController(Aurora.IAuroraEnvironment auroraEnv, string deviceId, string recipeId)
        {
            InitializeComponent();
            m_ViewModel = new UCLaserControllerViewModel(auroraEnv, deviceId, recipeId);
            this.DataContext = m_ViewModel;
            // e.NewValue is the new IsVisible value, boxed.
            IsVisibleChanged += (s, e) => m_ViewModel.CMD_VisibleChanged.Execute(e.NewValue);
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any run of non-digits matches, so "5" is accepted and "-" or "." is rejected by
            // setting Handled.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
