namespace EthernetIPTool.ViewModel
{
    /// <summary>
    /// One row of the device list. A new DeviceData is set as a whole, so the row shows it at once.
    /// </summary>
    public class DeviceDataItem : ViewModelBase
    {
        private DeviceData _deviceData;

        public DeviceDataItem(DeviceData deviceData)
        {
            _deviceData = deviceData;
        }

        public DeviceData DeviceData
        {
            get { return _deviceData; }
            set
            {
                _deviceData = value;
                this.RaisePropertyChanged("DeviceData");
            }
        }
    }
}
