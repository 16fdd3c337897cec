using System.Windows;
using System.Windows.Controls;

namespace AuroraLaser.Coherent.Compact.Views
{
    /// <summary>
    /// Interaction logic for UCLaserCompactCalibration.xaml
    /// </summary>
    public partial class UCLaserCompactCalibration : UserControl
    {
        public UCLaserCompactCalibration()
        {
            InitializeComponent();
            IsVisibleChanged += (s, e) => (DataContext as UCLaserCompactCalibrationViewModel)?.CMD_VisibleChanged.Execute(e.NewValue);
        }

        /// <summary>
        /// (Device Tab) Set the scroll to the latest row on the datagrid when the latest item is added.
        /// </summary>
        private void SelectionItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handles any DataGrid wired to it; other senders are ignored.
            var dg = sender as DataGrid;
            if (dg != null)
            {
                // Clearing or deselecting sets SelectedItem to null, so scrolling happens only
                // when a row is actually selected.
                if (dg.SelectedItem != null) dg.ScrollIntoView(dg.SelectedItem);
            }
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
