using System.Windows.Controls;

namespace AuroraLaser.Coherent.HyperRapid.Views
{
    public partial class UCCoherentHyperRapidLaserDevice : UserControl
    {
        /// <summary>
        /// Device panel; showing or hiding it starts or stops the view model's polling.
        /// </summary>
        public UCCoherentHyperRapidLaserDevice()
        {
            InitializeComponent();
            IsVisibleChanged += (s, e) => (DataContext as UCCoherentHyperRapidLaserDeviceViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
