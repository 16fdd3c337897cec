using System.Windows.Controls;

namespace AuroraLaser.Coherent.HyperRapid.Views
{
    public partial class UCCoherentHyperRapidLaserDevice : UserControl
    {
        /// <summary>
        /// Device panel with no content beyond the XAML root.
        /// </summary>
        public UCCoherentHyperRapidLaserDevice()
        {
            InitializeComponent();
        }
    }
}
