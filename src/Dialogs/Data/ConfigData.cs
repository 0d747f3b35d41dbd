/*
 * Acts as the editable model behind the device configuration dialog. SetDevice copies a device's
 * current network and password state into change-notifying properties, the user edits them through
 * bindings, and GetConfiguration turns the edited values into a TORRELIOConfiguration, so
 * SetDevice has to run first. Validation runs through the IDataErrorInfo indexer: each query for a
 * property name re-checks that one field, stores the result in a per-field flag and recomputes
 * HasError from all flags. The password setters bounce ConfirmPassword through a dummy value so
 * that its binding re-queries the indexer.
 */
using EthernetIPTool.EthernetIP.TORRELIO;
using EthernetIPTool.ViewModel;
using System;
using System.ComponentModel;
using System.Net;
using System.Resources;
using System.Text.RegularExpressions;

namespace EthernetIPTool.Dialogs.Data
{
    public class ConfigData : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// The indexer looks up its error messages here by key, in the UI culture that is current
        /// at lookup time.
        /// </summary>
        private static ResourceManager _res = new ResourceManager("EthernetIPTool.Resources.LanguageResources.Local.ConfigDataRes", typeof(App).Assembly);

        // device to work with
        private DeviceDataItem _device;
        /// <summary>
        /// _dhcpOff starts true, so a new object without a device shows DHCP off. SetDevice sets
        /// both flags as opposites, but GetConfiguration reads only DhcpOn.
        /// </summary>
        private bool _dhcpOff = true;
        private bool _dhcpOn;
        private string _ipAddr;
        private string _subnetmask;
        private string _gateway;
        private string _primaryDns;
        private string _secondaryDns;
        private string _hostName;
        private string _macAddr;

        private bool _changePwd;
        private bool _pwdRequired;        
        private string _password;
        private string _newPassword;
        private string _confirmPassword;
        /// <summary>
        /// These are per-field validation flags written by the indexer and its helpers, and
        /// UpdateError ORs all seven into HasError. They start false, so HasError stays false until
        /// fields are queried.
        /// </summary>
        private bool _ipAddrHasError;
        private bool _subnetHasError;
        private bool _gatewayHasError;
        private bool _primDnsHasError;
        private bool _secDnsHasError;
        private bool _hostNameHasError;
        private bool _confirmPwdHasError;
        private bool _passwordSettingsEnabled;

        public ConfigData()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null device. Each assignment goes through the
        /// property setter, so bindings are notified whenever the value differs. MacAddr is copied
        /// for display only, because GetConfiguration rereads it from the stored device.
        /// </summary>
        public void SetDevice(DeviceDataItem device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            _device = device;

            this.DhcpOff = !device.DeviceData.DHCPEnabled;
            this.DhcpOn = device.DeviceData.DHCPEnabled;

            this.IpAddr = device.DeviceData.IpAddr;
            this.Subnetmask = device.DeviceData.SubnetMask;
            this.Gateway = device.DeviceData.Gateway;
            this.PrimaryDns = device.DeviceData.NameServer;
            this.SecondaryDns = device.DeviceData.NameServer2;
            this.HostName = device.DeviceData.HostName;
            this.MacAddr = device.DeviceData.MacAddr;
            // Only whether the device requires a password is copied; no password text is read from
            // the device.
            this.PwdRequired = device.DeviceData.PasswordEnabled;
        }

        /// <summary>
        /// Requires SetDevice to have run first, because the MAC address comes from the stored
        /// device rather than the MacAddr property, and _device is null before that. Passwords are
        /// included only when their flags are set, with null turned into an empty string. With
        /// PwdRequired false, Password is left unset.
        /// </summary>
        public TORRELIOConfiguration GetConfiguration()
        {
            TORRELIOConfiguration config = new TORRELIOConfiguration();

            config.DhcpEnabled = this.DhcpOn;
            config.Gateway = this.Gateway;
            config.HostName = this.HostName;
            config.IpAddr = this.IpAddr;
            config.MacAddr = _device.DeviceData.MacAddr;
            config.NameServer = this.PrimaryDns;
            config.NameServer2 = this.SecondaryDns;
            config.SubnetMask = this.Subnetmask;

            if (this.PwdRequired)
            {
                config.Password = (this.Password != null ? this.Password : "");
            }

            if (this.ChangePwd)
            {
                config.NewPassword = (this.NewPassword == null ? "" : this.NewPassword);
            }
           
            return config;
        }


        /// <summary>
        /// Combined result of the seven field flags, set only by UpdateError. The setter raises no
        /// change notification, so consumers poll it, as the dialog's CanExecute handler does.
        /// </summary>
        public bool HasError { get; private set; }

        public bool DhcpOff
        {
            get { return _dhcpOff; }
            set
            {
                // Like every setter here, this one ignores an equal value and raises no
                // notification. The password setters rely on this when they step through a dummy
                // value.
                if (value != _dhcpOff)
                {
                    _dhcpOff = value;
                    this.RaisePropertyChanged("DhcpOff");
                }
            }
        }

        public bool DhcpOn
        {
            get { return _dhcpOn; }
            set
            {
                if (value != _dhcpOn)
                {
                    _dhcpOn = value;
                    this.RaisePropertyChanged("DhcpOn");
                }
            }
        }

        public string IpAddr
        {
            get { return _ipAddr; }
            set
            {
                if (value != _ipAddr)
                {
                    _ipAddr = value;
                    this.RaisePropertyChanged("IpAddr");
                }
            }
        }

        public string Subnetmask
        {
            get { return _subnetmask; }
            set
            {
                if (value != _subnetmask)
                {
                    _subnetmask = value;
                    this.RaisePropertyChanged("Subnetmask");
                }
            }
        }

        public string Gateway
        {
            get { return _gateway; }
            set
            {
                if (value != _gateway)
                {
                    _gateway = value;
                    this.RaisePropertyChanged("Gateway");
                }
            }
        }

        public string PrimaryDns
        {
            get { return _primaryDns; }
            set
            {
                if (value != _primaryDns)
                {
                    _primaryDns = value;
                    this.RaisePropertyChanged("PrimaryDns");
                }
            }
        }

        public string SecondaryDns
        {
            get { return _secondaryDns; }
            set
            {
                if (value != _secondaryDns)
                {
                    _secondaryDns = value;
                    this.RaisePropertyChanged("SecondaryDns");
                }
            }
        }

        public string HostName
        {
            get { return _hostName; }
            set
            {
                if (value != _hostName)
                {
                    _hostName = value;
                    this.RaisePropertyChanged("HostName");
                }
            }
        }

        public string MacAddr
        {
            get { return _macAddr; }
            set
            {
                if (value != _macAddr)
                {
                    _macAddr = value;
                    this.RaisePropertyChanged("MacAddr");
                }
            }
        }

      
        public bool ChangePwd
        {
            get { return _changePwd; }
            set
            {
                if (value != _changePwd)
                {
                    // The field is updated before the boxes are cleared, so any revalidation
                    // caused below already sees ChangePwd false, and ValidateConfirmPassword then
                    // clears its flag.
                    _changePwd = value;
                  
                    if (_changePwd == false)
                    {
                        // clean these boxes every time when "change pwd" is toggled off to prevent validation bugs
                        this.NewPassword = "";
                        // Setting "?" and then "" makes two real changes, and so a ConfirmPassword
                        // notification, even when the box was already empty.
                        this.ConfirmPassword = "?";
                        this.ConfirmPassword = "";
                    }
                    
                    this.RaisePropertyChanged("ChangePwd");
                }
            }
        }

        public bool PwdRequired
        {
            get { return _pwdRequired; }
            set
            {
                if (value != _pwdRequired)
                {
                    _pwdRequired = value;
                    this.RaisePropertyChanged("PwdRequired");
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }


        public string NewPassword
        {
            get { return _newPassword; }
            set
            {
                if (value != _newPassword)
                {
                    _newPassword = value;
                    // Length 1 is reached when the first character is typed into an empty box, and
                    // also when the text is shortened back to one character; either way the
                    // confirmation box is emptied. Example: typing "a" leaves NewPassword "a" and
                    // ConfirmPassword "", which ValidateConfirmPassword flags as a mismatch while
                    // ChangePwd is on.
                    if (_newPassword.Length == 1)
                    {
                        this.ConfirmPassword = "?";            // trigger validation
                        this.ConfirmPassword = "";
                    }
                    this.RaisePropertyChanged("NewPassword");
                }
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (value != _confirmPassword)
                {
                    _confirmPassword = value;
                    this.RaisePropertyChanged("ConfirmPassword");
                }
            }
        }

        public bool PasswordSettingsEnabled
        {
            get { return _passwordSettingsEnabled; }
            set
            {
                if (value != _passwordSettingsEnabled)
                {
                    _passwordSettingsEnabled = value;
                    this.RaisePropertyChanged("PasswordSettingsEnabled");
                }
            }
        }

        // IDataErrorInfo
        public string Error
        {
            get
            {
                // No object-level error is reported; all messages come per property from the
                // indexer.
                return null;
            }
        }

        /// <summary>
        /// Bindings that validate on data errors call this with a property name. A null return
        /// means valid, and any other string is shown as the error. Names outside the seven handled
        /// here throw NotImplementedException, so only these properties may be bound with
        /// validation.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (name == "IpAddr")
                {
                    IPAddress ip;
                    if (IPAddress.TryParse(this.IpAddr, out ip))
                    {
                        _ipAddrHasError = false;
                        this.UpdateError();
                        return null;
                    }
                    else
                    {
                        _ipAddrHasError = true;
                        this.UpdateError();
                        return _res.GetString("ErrInvalidIP");
                    }
                }
                else if (name == "Subnetmask")
                {
                    IPAddress subnetmask;

                    if (IPAddress.TryParse(this.Subnetmask, out subnetmask))
                    {
                        _subnetHasError = false;
                        this.UpdateError();
                        return null;
                    }
                    else
                    {
                        _subnetHasError = true;
                        this.UpdateError();
                        return _res.GetString("ErrInvalidSubnet");                        
                    }                
                }
                else if (name == "Gateway")
                {
                    IPAddress gateway;
                    if (IPAddress.TryParse(this.Gateway, out gateway))
                    {
                        _gatewayHasError = false;
                        this.UpdateError();
                        return null;
                    }
                    else
                    {
                        _gatewayHasError = true;
                        this.UpdateError();
                        return _res.GetString("ErrInvalidGateway");
                    }
                }
                else if (name == "PrimaryDns")
                {
                    IPAddress dns;
                    if (IPAddress.TryParse(this.PrimaryDns, out dns))
                    {
                        _primDnsHasError = false;
                        this.UpdateError();
                        return null;
                    }
                    else
                    {
                        _primDnsHasError = true;
                        this.UpdateError();
                        return _res.GetString("ErrInvalidDns");
                    }
                }
                else if (name == "SecondaryDns")
                {
                    // The secondary server is validated like the primary one, so an empty
                    // secondary box is an error, not a way to leave it unset.
                    IPAddress dns;
                    if (IPAddress.TryParse(this.SecondaryDns, out dns))
                    {
                        _secDnsHasError = false;
                        this.UpdateError();
                        return null;
                    }
                    else
                    {
                        _secDnsHasError = true;
                        this.UpdateError();
                        return _res.GetString("ErrInvalidDns");
                    }
                }
                else if (name == "HostName")
                {
                    return ValidateHostName();
                }
                else if (name == "ConfirmPassword")
                {
                    return ValidateConfirmPassword();
                }
                else
                    throw new NotImplementedException();
            } 
        }


        // update combined boolean for getting known of any errors
        private void UpdateError()
        {
            // Each flag is refreshed only when its own name is queried, so a field whose binding
            // has not asked yet keeps its last value in this result.
            this.HasError = (_ipAddrHasError || _subnetHasError || _gatewayHasError || _primDnsHasError || _secDnsHasError || _hostNameHasError ||
                             _confirmPwdHasError);
        }

        /// <summary>
        /// The flag is reset before matching so that a name that is now valid clears an earlier
        /// error. UpdateError then runs on both paths.
        /// </summary>
        private string ValidateHostName()
        {
            string error = null;
            _hostNameHasError = false;
            // host name should have only letters, numbers and "-" or "_"
            Regex rx = new Regex(@"^[a-zA-Z0-9\-_]*$");

            // "*" lets an empty name pass, and a missing (null) name counts as empty. Example:
            // "plc-01_a" passes, "plc.local" fails on the dot.
            Match m = rx.Match(this.HostName != null ? this.HostName : "");
            if (m.Success == false)
            {
                _hostNameHasError = true;
                error = _res.GetString("ErrInvalidHostname");
            }

            this.UpdateError();
            return error;
        }

        /// <summary>
        /// The flag is cleared and HasError recomputed before the ChangePwd check, so turning
        /// password change off also drops a pending mismatch from HasError.
        /// </summary>
        private string ValidateConfirmPassword()
        {
            string error = null;
            _confirmPwdHasError = false;
            this.UpdateError();

            if (this.ChangePwd == false)
                return null;

            // This is a plain string comparison, so case matters and null differs from "".
            // NewPassword "" with ConfirmPassword null counts as a mismatch, while two nulls
            // match.
            if (this.NewPassword != this.ConfirmPassword)
            {
                _confirmPwdHasError = true;
                error = _res.GetString("ErrInvalidPwd");
            }

            this.UpdateError();
            return error;
        }
    }
}
