/*
 * Holds the latest values read from a laser driver for data binding and passes user changes back
 * through an SPDC810DataService. Query methods call the service with locals passed by ref and copy
 * the results into properties, whose setters raise change notifications through BindableBase.
 * PumpPower and CrystalTempSet also send a changed value to the device, so reading them back
 * writes any differing value again. Init, UpdateStatus and the reported scaling branch on
 * ThorlabsProduct.ProductName, handling SPDC810N and SPDC1550N apart from other products.
 */
namespace Thorlabs.Device.Plugin.Model
{
    using Prism.Mvvm;
    using System;
    using System.Globalization;
    using Thorlabs.Device.Plugin.Services;
    using Thorlabs.Device.Shared;

    [Serializable]
    public class SPDC810Model : BindableBase
    {
        /// <summary>
        /// Every method and the PumpPower and CrystalTempSet setters call through this service, so
        /// it must not be null.
        /// </summary>
        private SPDC810DataService _dataService;

        private string _powerUP;
        private string _laserUP;
        private string _warn;
        private string _soft;
        private string _clip;
        private string _poti;

        private double _current;
        private double _power;
        private double _pumpPower;
        private double _crystalTempSet;
        private double _tempD;
        private double _tempS;

        private string _channelStatus;
        private bool _laserStatus;
        private string _supplyStatus;
        private string _tempStatus;
        private string _upTimeStatus;
        private string _firmwareVersion;
        private string _id;
        private string _deviceStatusStr;
        private string _serailNumber;
        private string _displayMode;
        private bool pumpDiodeDriverState;

        private ushort _errFlag;

        /// <summary>
        /// PowerUP, LaserUP and the four limit properties set their fields without notifying.
        /// GetUpTime and GetLimits raise the notifications themselves after assigning.
        /// </summary>
        public string PowerUP
        {
            get { return _powerUP; }
            set { _powerUP = value; }
        }

        public string LaserUP
        {
            get { return _laserUP; }
            set { _laserUP = value; }
        }

        public string WARN
        {
            get { return _warn; }
            set { _warn = value; }
        }

        public string SOFT
        {
            get { return _soft; }
            set { _soft = value; }
        }

        public string CLIP
        {
            get { return _clip; }
            set { _clip = value; }
        }

        public string POTI
        {
            get { return _poti; }
            set { _poti = value; }
        }

        public double Current
        {
            get { return _current; }
            set
            {
                if (_current != value)
                {
                    SetProperty(ref _current, value);
                }
            }
        }

        public double ReportedPower
        {
            get { return _power; }
            set
            {
                if (_power != value)
                {
                    SetProperty(ref _power, value);
                }
            }
        }

        /// <summary>
        /// A changed value is also sent to channel 1, including when the change comes from a device
        /// read such as GetPumpPower or GetSavedPumpPower. An unchanged value sends nothing,
        /// because the service call sits inside the equality check.
        /// </summary>
        public double PumpPower
        {
            get { return _pumpPower; }
            set
            {
                if (_pumpPower != value)
                {
                    SetProperty(ref _pumpPower, value);
                    _dataService.SetPumpPower(1, value); 
                }
            }
        }

        /// <summary>
        /// Likewise a changed value goes to SetCrystalTemp, and the read-back in
        /// GetCrystalTemperature assigns through this setter.
        /// </summary>
        public double CrystalTempSet
        {
            get { return _crystalTempSet; }
            set
            {
                if (_crystalTempSet != value)
                {
                    SetProperty(ref _crystalTempSet, value);
                    _dataService.SetCrystalTemp(value);
                }
            }
        }

        public double TempDiode
        {
            get { return _tempD; }
            set
            {
                if (_tempD != value)
                {
                    SetProperty(ref _tempD, value);
                }
            }
        }

        public double TempCrystal
        {
            get { return _tempS; }
            set
            {
                if (_tempS != value)
                {
                    SetProperty(ref _tempS, value);
                }
            }
        }

        public string ChannelStatus
        {
            get { return _channelStatus; }
            set
            {
                if (_channelStatus != value)
                {
                    SetProperty(ref _channelStatus, value);
                }
            }
        }


        public bool LaserStatus
        {
            get { return _laserStatus; }
            set
            {
                if (_laserStatus != value)
                {
                    SetProperty(ref _laserStatus, value);
                }
            }
        }

        public string SupplyStatus
        {
            get { return _supplyStatus; }
            set
            {
                if (_supplyStatus != value)
                {
                    SetProperty(ref _supplyStatus, value);
                }
            }
        }

        public string TempStatus
        {
            get { return _tempStatus; }
            set
            {
                if (_tempStatus != value)
                {
                    SetProperty(ref _tempStatus, value);
                }
            }
        }

        public string UpTimeStatus
        {
            get { return _upTimeStatus; }
            set
            {
                if (_upTimeStatus != value)
                {
                    SetProperty(ref _upTimeStatus, value);
                }
            }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            set
            {
                if (_firmwareVersion != value)
                {
                    SetProperty(ref _firmwareVersion, value);
                }
            }
        }

        public string ID
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    SetProperty(ref _id, value);
                }
            }
        }

        public string DeviceStatusStr
        {
            get { return _deviceStatusStr; }
            set
            {
                if (_deviceStatusStr != value)
                {
                    SetProperty(ref _deviceStatusStr, value);
                }
            }
        }

        public string SerialNumber
        {
            get { return _serailNumber; }
            set
            {
                if (_serailNumber != value)
                {
                    SetProperty(ref _serailNumber, value);
                }
            }
        }

        public string DisplayMode
        {
            get { return _displayMode; }
            set
            {
                if (_displayMode != value)
                {
                    SetProperty(ref _displayMode, value);
                }
            }
        }

        /// <summary>
        /// There is no outer equality check here; SetProperty alone decides whether to notify.
        /// </summary>
        public bool PumpDiodeDriverState
        {
            get { return pumpDiodeDriverState; }
            set { SetProperty(ref pumpDiodeDriverState, value); }
        }

        /// <summary>
        /// Computed from _errFlag with no backing field, so bindings only see it update through the
        /// notification that ErrFlag raises.
        /// </summary>
        public bool HaveError
        {
            get { return _errFlag == 1; }
        }

        public ushort ErrFlag
        {
            get { return _errFlag; }
            set
            {
                if (_errFlag != value)
                {
                    SetProperty(ref _errFlag, value);
                    // HaveError depends on this field, so its change is announced explicitly.
                    OnPropertyChanged("HaveError");
                }
            }
        }

        public SPDC810Model(SPDC810DataService dataService)
        {


            _dataService = dataService;
        }

        /// <summary>
        /// initialize laser drive
        /// </summary>
        public void Init()
        {
            // SPDC810N and SPDC1550N only read their current state: laser status, pump power and
            // crystal temperature.
            if (ThorlabsProduct.ProductName == "SPDC810N" || ThorlabsProduct.ProductName == "SPDC1550N")
            {
                GetStatusLaser();
                GetPumpPower();
                GetCrystalTemperature();
            }
            else 
            {

                // Other products are set up in a fixed order. The saved pump power is read first,
                // and assigning it to PumpPower writes any changed value to channel 1. Then talk
                // level and echo are set, channel 2 power is set to 0, channel 1 is enabled,
                // channel 2 is disabled and the laser is switched off, which also clears
                // PumpDiodeDriverState.
                GetSavedPumpPower();
                _dataService.SetTalkLevelUsual();
                _dataService.SetEhcoOn();
                _dataService.SetPumpPower(2, 0);
                EnableChannel(1);
                DisableChannel(2);
                TurnLaserOff();
            }

        }

        /// <summary>
        /// GetFirmwareVersion
        /// </summary>
        public void GetFirmwareVersion()
        {
            // The local starts as "", so a read that leaves it untouched sets FirmwareVersion to
            // "" rather than keeping the old value. GetID, GetSerialNumber, GetDisplayMode,
            // GetStatusChannel and GetStatusSupply behave the same way.
            string firmwareVersion = "";
            _dataService.GetFirmwareVersion(ref firmwareVersion);
            FirmwareVersion = firmwareVersion;
        }

        public void GetID()
        {
            string id= "";
            _dataService.GetID(ref id);
            ID = id;
        }

        /// <summary>
        /// Turn Laser On
        /// </summary>
        public void TurnLaserOn()
        {
            _dataService.TurnLaserOn();
        }

        /// <summary>
        /// Turn Laser Off
        /// </summary>
        public void TurnLaserOff()
        {
            _dataService.TurnLaserOff();
            // The driver state is cleared without reading the status back. TurnLaserOn leaves it
            // as it is until GetStatusLaser runs.
            PumpDiodeDriverState = false;
        }

        /// <summary>
        /// Enable  channel on the laser
        /// </summary>
        public void EnableChannel(int channel)
        {
            _dataService.EnableChannel(channel);
        }

        /// <summary>
        ///  Disable channel on the laser
        /// </summary>
        public void DisableChannel(int channel)
        {
            _dataService.DisableChannel(channel);
        }

        /// <summary>
        ///  Get SerialNumber
        /// </summary>
        public void GetSerialNumber()
        {
            string serialNumber = "";
            _dataService.GetSerialNumber(ref serialNumber);
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Get Display Mode on or off
        /// </summary>
        public void GetDisplayMode()
        {
            string displayMode = "";
            _dataService.GetDisplayMode(ref displayMode);
            DisplayMode = displayMode;
        }

        /// <summary>
        /// Get StatusChannel
        /// </summary>
        public void GetStatusChannel()
        {
            string strStatusChannel = "";
            _dataService.GetStatusChannel(ref strStatusChannel);
            ChannelStatus = strStatusChannel;
        }

        /// <summary>
        /// Get StatusLaser
        /// </summary>
        public void GetStatusLaser()
        {
            string strStatusLaser = "";
            _dataService.GetStatusLaser(ref strStatusLaser);
            // Only the exact words "ON" and "Enabled" count as on. Any other text, including the
            // "" left by a read that assigns nothing, sets both flags to false.
            if (strStatusLaser == "ON" || strStatusLaser == "Enabled")
            {
                LaserStatus = true;
                PumpDiodeDriverState = true;
            }
            else
            {
                LaserStatus = false;
                PumpDiodeDriverState = false;
            }
        }

        /// <summary>
        /// GetStatusSupply
        /// </summary>
        public void GetStatusSupply()
        {
            string strStatusSupply = "";
            _dataService.GetStatusSupply(ref strStatusSupply);
            SupplyStatus = strStatusSupply;
        }

        /// <summary>
        /// get Crystal Temperature
        /// </summary>
        public void GetCrystalTemperature()
        {
            // The local starts at 0 and is assigned through CrystalTempSet, so any value that
            // differs from the held one is passed back to SetCrystalTemp.
            double crystalTemperature = 0;
            _dataService.GetCrystalTemperature(ref crystalTemperature);
            CrystalTempSet = crystalTemperature;
        }

        /// <summary>
        ///  Get PumpPower
        /// </summary>
        public void GetPumpPower()
        {
            // As with the crystal temperature, the value read goes through PumpPower, so a value
            // that differs from the held one is written to channel 1.
            double pumpPower = 0;
            _dataService.GetPumpPower(ref pumpPower);
            PumpPower = pumpPower;
        }

        /// <summary>
        /// Get SavedPumpPower
        /// </summary>
        public void GetSavedPumpPower()
        {
            // Expects a reply such as "CH1, PWR:12.5 mW"; the text between the prefix and " mW"
            // becomes 12.5, read with a decimal point whatever the culture.
            string strSavePower = "";
            _dataService.GetSavedPumpPower(ref strSavePower);
            string[] data = strSavePower.Split(new string[] { " mW" }, StringSplitOptions.None);
            // Splitting on an absent " mW" returns the whole string, so the suffix is optional.
            // The prefix is required, because the number must end up as element 1.
            data = data[0].Split(new string[] { "CH1, PWR:" }, StringSplitOptions.None);
            try
            {
                PumpPower = Convert.ToDouble(data[1], CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
            {
                // On a badly formed number or a missing prefix PumpPower keeps its previous value.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        ///  UpdateStatus
        /// </summary>
        public void UpdateStatus()
        {
            // errFlag and deviceStatus start as an error, so the model reports one unless the
            // service overwrites them.
            ushort errFlag = 1;
            double yellowDiodeCurrent = 0.0;
            double yellowPower = 0.0;
            double tempCurrent = 0.0;
            double tempDiode = 0.0;
            string deviceStatus = "Default Status Error";
            string strDisplayMode = "";
            _dataService.GetStatus(ref yellowDiodeCurrent, ref yellowPower, ref tempCurrent, ref tempDiode, ref errFlag, ref deviceStatus, ref strDisplayMode);
            Current = yellowDiodeCurrent;

            // SPDC810N and SPDC1550N keep power as read and multiply current by 1000, e.g. 0.0452
            // becomes 45.2. Other products keep current as read and divide power by 1000, e.g.
            // 12500 becomes 12.5.
            if (ThorlabsProduct.ProductName == "SPDC810N" || ThorlabsProduct.ProductName == "SPDC1550N")
            {
                ReportedPower = yellowPower;
                Current = yellowDiodeCurrent * 1000;
            }
            else {
                ReportedPower = yellowPower / 1000;
                Current = yellowDiodeCurrent;
            }

            TempDiode = tempDiode;
            TempCrystal = tempCurrent;
            DeviceStatusStr = deviceStatus;
            DisplayMode = strDisplayMode;
            ErrFlag = errFlag;

            // For these products four more service calls follow the status pass. The GetPumpPower
            // and GetCrystalTemperature reads can write their values back through the property
            // setters.
            if (ThorlabsProduct.ProductName == "SPDC810N" || ThorlabsProduct.ProductName == "SPDC1550N")
            {
                GetStatusLaser();
                GetPumpPower();
                GetCrystalTemperature();
                GetDisplayMode();
            }
        }

        /// <summary>
        ///  Get uptimer
        /// </summary>
        public void GetUpTime()
        {
            string sPowerUP = "";
            string sLaserUP = "";
            _dataService.GetUpTimers(ref sPowerUP, ref sLaserUP);

            PowerUP = sPowerUP;
            // PowerUP has a plain setter, so the notification is raised here, as it is for LaserUP
            // next.
            OnPropertyChanged("PowerUP");
            LaserUP = sLaserUP;
            OnPropertyChanged("LaserUP");
        }

        /// <summary>
        /// Get Limits
        /// </summary>
        public void GetLimits()
        {
            string sWARN = "";
            string sSOFT = "";
            string sCLIP = "";
            string sPOTI = "";
            _dataService.GetLimits(ref sWARN, ref sSOFT, ref sCLIP, ref sPOTI);

            WARN = sWARN;
            OnPropertyChanged("WARN");
            SOFT = sSOFT;
            OnPropertyChanged("SOFT");
            CLIP = sCLIP;
            OnPropertyChanged("CLIP");
            POTI = sPOTI;
            OnPropertyChanged("POTI");
        }

        /// <summary>
        /// Only the exact strings "ON" and "OFF" send a command; any other mode, including lower
        /// case, does nothing.
        /// </summary>
        public void SetDisplayMode(string mode)
        {
            if (mode == "ON")
            {
                _dataService.TurnDisplayOn();
            }
            else if (mode =="OFF")
            {
                _dataService.TurnDisplayOff();
            }
        }
    }
}
