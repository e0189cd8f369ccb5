/*
 * Stand-in for MahApps.Metro's MetroWindow, which the package registry does not serve here: a
 * plain WPF window with none of the library's styling, so the views can derive from it.
 */
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
