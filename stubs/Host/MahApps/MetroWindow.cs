// Replacement for the MahApps.Metro library's window (no registry serves it): a plain WPF Window
// under the MahApps XAML namespace.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window { }
}
