using System.Windows.Controls;

namespace AuroraLaser.Coherent.Compact.Views
{
    /// <summary>
    /// Status panel of the Compact laser; its view model is UCLaserCompactInfoViewModel.
    /// </summary>
    public partial class UCLaserCompactInfo : UserControl
    {
        public UCLaserCompactInfo()
        {
            InitializeComponent();
            IsVisibleChanged += (s, e) => (DataContext as UCLaserCompactInfoViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
