using System.ComponentModel;
using System.Windows;
using LOC.RABBIT;

namespace MIVIREX
{
    /// <summary>
    /// Setting.xaml: the registration options. MainWindow shows the same instance again,
    /// so OK and closing only hide it.
    /// </summary>
    public partial class Setting : Window
    {
        public InputInfo InputInfo;
        private RABBIT HeldRABBIT;

        public Setting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The RABBIT kept for all image sets: created from InputInfo the first time it is read.
        /// </summary>
        public RABBIT RABBIT
        {
            get
            {
                if (HeldRABBIT == null)
                {
                    HeldRABBIT = new RABBIT(InputInfo);
                }
                return HeldRABBIT;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Hide(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
