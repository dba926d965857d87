/*
 * A WPF window with no code-behind logic; its XAML markup defines everything.
 */
using System.Windows;

namespace WpfApp1
{
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            // Builds the XAML-defined content; named elements are null before this runs.
            InitializeComponent();
        }
    }
}
