/*
 * Code-behind for the HyperRapid resource monitoring view; each visibility change is passed to the
 * view model's CMD_VisibleChanged command with the new visibility flag.
 */
namespace AuroraLaser.Coherent.HyperRapid.Views
{
    public partial class UCCoherentHyperRapidResourceMonitoring : System.Windows.Controls.UserControl
    {
        public UCCoherentHyperRapidResourceMonitoring()
        {
            InitializeComponent();
            // With a DataContext of any other type the change is dropped.
            IsVisibleChanged += (s, e) => (DataContext as UCCoherentHyperRapidResourceMonitoringViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
