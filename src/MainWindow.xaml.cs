/*
 * Turns button clicks into calls on one view model, and turns that view model's job events into
 * lines in the log box, each built from a named resource text filled with the event's values. The
 * view model is created with the window, so it takes the window thread's synchronization context
 * when there is one. Configure first collects the settings in a modal dialog and acts only when
 * the dialog is confirmed.
 */
using System;
using System.Windows;
using EthernetIP.Communication.Scanner;
using EthernetIPTool.Dialogs;
using EthernetIPTool.EthernetIP.UCMMSequence;
using EthernetIPTool.ViewModel;

namespace EthernetIPTool
{
    /// <summary>
    /// The device list and the buttons that start the jobs; the results are written to the log
    /// box with the texts of App.Resx.
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainViewModel _vm = new MainViewModel();

        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = _vm;

            // The two scans report once, together; on failure string.Concat joins the collected
            // error texts into the message.
            _vm.ScanFinished += (sender, e) => Show(e.Result == UdpScanResult.Success
                ? Text("ScanFinished", _vm.Devices.Count)
                : Text("BroadcastFailed", string.Concat(e.ErrMessage)));
            // The resource name is built from the result value, so every ConfigResult value needs
            // a text named TORRELIO followed by that value.
            _vm.TORRELIOConfigResponse += (sender, e) => Show(Text("TORRELIO" + e.ConfigResult, e.MacAddr, e.ErrUnknown));
            _vm.TORRELIOConfigFinished += (sender, e) => Show(e.UdpBroadcastResult.Result == UdpScanResult.Success
                ? Text("TORRELIOConfigFinished", e.MacAddr)
                : Text("BroadcastFailed", string.Concat(e.UdpBroadcastResult.ErrMessage)));
            // e.Message already starts with the device address, since the view model adds it.
            _vm.ConfigureFinished += (sender, e) => Show(e.ResultCode == UCMMComResultCode.OK
                ? Text("ConfigureOk", e.Message)
                : Text("ConfigureFailed", e.ResultCode, e.Message));
            _vm.ReadSettingsFailed += (sender, e) => Show(Text("ReadSettingsFailed", e.ResultCode, e.Message));
            // UserState is the list item that TestTransmission was given, so the cast holds.
            _vm.TestTransmissionFinished += (sender, e) => Show(e.Error == null
                ? Text("TestTransmissionOk", ((DeviceDataItem)e.UserState).DeviceData.IpAddr)
                : Text("TestTransmissionFailed", ((DeviceDataItem)e.UserState).DeviceData.IpAddr, e.Error.Message));
        }

        /// <summary>
        /// Looks up the format text by name and fills its numbered placeholders from args, in
        /// order.
        /// </summary>
        private static string Text(string name, params object[] args)
        {
            return string.Format(App.Resx.GetString(name), args);
        }

        private void Show(string text)
        {
            log.AppendText(text + Environment.NewLine);
            log.ScrollToEnd();
        }

        private void HandleScanClick(object sender, RoutedEventArgs e)
        {
            _vm.Scan();
        }

        private void HandleConfigureClick(object sender, RoutedEventArgs e)
        {
            // Held in a local so the dialog and the configure call work on the same item.
            DeviceDataItem selected = _vm.SelectedDevice;
            if (selected == null)
            {
                Show(Text("NoDeviceSelected"));
                return;
            }
            ConfigDlg dlg = new ConfigDlg { Owner = this };
            dlg.Data.SetDevice(selected);
            // ShowDialog gives a nullable bool; only true configures, while false and null cancel.
            if (dlg.ShowDialog() == true)
            {
                _vm.Configure(selected, dlg.Data.GetConfiguration());
            }
        }

        private void HandleTestTransmissionClick(object sender, RoutedEventArgs e)
        {
            if (_vm.SelectedDevice == null)
            {
                Show(Text("NoDeviceSelected"));
                return;
            }
            Show(Text("TestTransmissionStarted", _vm.SelectedDevice.DeviceData.IpAddr));
            _vm.TestTransmission(_vm.SelectedDevice);
        }

        private void HandleInfoClick(object sender, RoutedEventArgs e)
        {
            new InfoDlg { Owner = this }.ShowDialog();
        }
    }
}
