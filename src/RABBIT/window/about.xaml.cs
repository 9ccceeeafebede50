/*
 * Code behind for the About window, which hides instead of closing and lets its hyperlinks open
 * their target address.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.ComponentModel;

namespace MIVIREX
{
    /// <summary>
    /// About.xaml 的相互作用逻辑
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void Window_Hide(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps this window instance alive, so it can be shown again.
            e.Cancel = true;
            this.Hide();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink h = sender as Hyperlink;
            Process.Start(new ProcessStartInfo(h.NavigateUri.AbsoluteUri));
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
