/*
 * A small message window whose Text control Window1 fills before calling Show; a mouse press on
 * either the continue button or its label closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Printer_Installer
{
    /// <summary>
    /// Interaction logic for ScreenMessage.xaml
    /// </summary>
    public partial class ScreenMessage : Window
    {
        public ScreenMessage()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void cmdContinue_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }

        private void lblContinue_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
