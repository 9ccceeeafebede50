/*
 * Code behind for a dialog whose Accept and Decline buttons both just close it, so neither choice
 * is recorded here.
 */
using System.Windows;
using System.Windows.Controls;

namespace MIVIREX
{
    /// <summary>
    /// AccuracyAssessment.xaml 的相互作用逻辑
    /// </summary>
    public partial class AccuracyAssessment : Window
    {
        public AccuracyAssessment()
        {
            InitializeComponent();
        }

        private void Accept_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Decline_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
