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
        /// Everything in the view comes from InitializeComponent; the host sets its DataContext.
        /// </summary>
        public UCTruPulseNanoView()
        {
            InitializeComponent();
        }
    }
}
