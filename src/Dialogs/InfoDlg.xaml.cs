/*
 * Shows an information window that closes with a true result on OK and opens clicked hyperlinks
 * outside the application.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Diagnostics;
using Application = System.Windows.Application;

namespace EthernetIPTool.Dialogs
{
    /// <summary>
    /// Interaction logic for InfoDlg.xaml
    /// </summary>
    public partial class InfoDlg : Window
    {
        public InfoDlg()
        {
            InitializeComponent();
        }


        void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// The link address is handed to Process.Start, and Handled stops WPF from also navigating
        /// inside the window.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
