/*
 * Builds the view model for a compact laser device page from two sub view models. The control part
 * is created from the environment and device id, and the info part is given the device looked up
 * in DeviceManager; the UserControl only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using Aurora;
using Aurora.View;

namespace AuroraLaser.Coherent.Compact.Views
{
    public class UCCoherentCompactDeviceViewModel : NotifyPropertyChangedBase
    {
        #region [Public Properties]

        public UCLaserCompactControlViewModel CompactControl { get; }
        public UCLaserCompactInfoViewModel CompactInfo { get; }
        #endregion

        #region [Constructor]

        public UCCoherentCompactDeviceViewModel(IAuroraEnvironment aurora, string deviceId)
        {
            CompactControl = new UCLaserCompactControlViewModel(aurora, deviceId);
            // The as cast passes null to the info view model when the device under that id is not
            // a LaserDeviceCompact.
            CompactInfo = new UCLaserCompactInfoViewModel((aurora.DeviceManager[deviceId] as LaserDeviceCompact));
        }

        #endregion
    }

    /// <summary>
    /// CompactControl, CompactInfo 2개의 Sub Control을 가지고 있는 Coherent Compact Control
    /// </summary>
    public partial class UCCoherentCompactDevice : UserControl
    {
        public UCCoherentCompactDevice()
        {
            InitializeComponent();
        }
    }
}
