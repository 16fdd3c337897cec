using System.Windows;
using System.Windows.Controls;

namespace AuroraLaser.Trumpf.TruPulseNano.Views
{
    /// <summary>
    /// UCTruPulseNanoView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCTruPulseNanoView : UserControl
    {
        /// <summary>
        /// View with no content. Everything in it comes from InitializeComponent.
        /// </summary>
        public UCTruPulseNanoView()
        {
            InitializeComponent();
        }
    }
}
