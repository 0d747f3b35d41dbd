/*
 * Hosts a modal settings dialog whose bindings go to a ConfigData object created in the
 * constructor. The OK command is enabled only while that object reports no validation errors, and
 * OK or Cancel close the dialog by setting DialogResult.
 */
using EthernetIPTool.Dialogs.Data;
using System.Windows;

namespace EthernetIPTool.Dialogs
{
    public partial class ConfigDlg : Window
    {
        public ConfigDlg()
        {
            InitializeComponent();

            this.Data = new EthernetIPTool.Dialogs.Data.ConfigData();
            this.Data.PasswordSettingsEnabled = EthernetIPTool.Properties.Settings.Default.PasswordSettingsEnabled;
            this.DataContext = this.Data;
        }

        public bool EnableCancelBtn => true;

        public EthernetIPTool.Dialogs.Data.ConfigData Data { get; private set; }


        void HandleOkCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // You can set the CanExecute property of e to False
            e.CanExecute = !this.Data.HasError; ;
        }

        void HandleOkCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
           // Setting DialogResult on a window opened with ShowDialog closes it and makes
           // ShowDialog return this value.
           this.DialogResult = true;
        }


        void HandleCancelCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // You can set the CanExecute property of e to False
            e.CanExecute = true;
        }

        void HandleCancelCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
        }        

    }
}
