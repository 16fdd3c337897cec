using Aurora;
using Aurora.Api.Manager;
using System.Windows.Controls;

namespace AuroraLaser
{
    /// <summary>
    /// UCLaserDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCLaserDevice : UserControl
    {
        /// <summary>
        /// All UI state and commands come from UCLaserDeviceViewModel; this constructor builds the
        /// visual tree and passes visibility changes to the view model.
        /// </summary>
        public UCLaserDevice()
        {
            InitializeComponent();
            IsVisibleChanged += (s, e) => (DataContext as UCLaserDeviceViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }
    }
}
