/*
 * Wraps a serial-connected SPDC810-family instrument: opens and closes a device handle, then reads
 * status, timers, limits and identity and sends laser, display, channel, pump and temperature
 * commands. The product name picks the command set: "SPDC810N" and "SPDC1550N" go to
 * SPDC810NCommandProvider and any other name goes to SPDC810CommandProvider, though some methods
 * call one provider regardless. OpenDevice must succeed before the other calls, since it sets the
 * handle and serial number and starts the queue thread. Device commands go through the base
 * class's Invoke, and output parameters are written only after the call's result is checked.
 */
using System;
using System.Text;

using Thorlabs.PluginInterfaces;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using Thorlabs.Device.Shared.DeviceDataService;

namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// Open and close report SUCCESS or ERROR, but the device commands treat 0 as success and
    /// anything else as failure. Most getters throw on failure, while GetUpTimers and
    /// GetFirmwareVersion fall back to "N/A".
    /// </summary>
    public class SPDC810DataService : DataService
    {
        /// <summary>
        /// Returned by OpenDevice when the handle is negative or opening throws.
        /// </summary>
        public const int ERROR = -1;
        public const int SUCCESS = 1;

        /// <summary>
        /// Opens at 115200 baud. The timeout of 3 is passed on but OpenDevice never uses it.
        /// </summary>
        public override int TryOpenDevice(string serialNo)
        {
            return OpenDevice(serialNo, 115200, 3);
        }

        /// <summary>
        /// When connected, returns the provider's own close result, not SUCCESS or ERROR. When not
        /// connected, returns SUCCESS, so a second close in a row is harmless.
        /// </summary>
        public override int TryCloseDevice()
        {
            int ret = 0;

            if (IsConnected)
            {
                StopQueueThread();

                // The provider is chosen by product name, so the name must not change between open
                // and close, or the close goes to the other command set.
                if((ThorlabsProduct.ProductName == "SPDC810N")||(ThorlabsProduct.ProductName == "SPDC1550N"))
                {
                    ret = SPDC810NCommandProvider.SPDC810Close();
                }
                else
                {
                    ret = SPDC810CommandProvider.SPDC810Close();
                }
                // The handle is reset even if the close call reported failure, so the device
                // counts as closed from here on.
                deviceHandle = -1;
                return ret;
            }

            return SUCCESS;
        }

        /// <summary>
        /// Always uses the SPDC810CommandProvider list call, whatever the product name. The return
        /// value is passed through unchanged.
        /// </summary>
        public int List(ref string result)
        {
            // The fixed 10240-byte buffer is the most the listing can fill.
            int len = 1024 * 10;
            var ptr = new byte[len];
            int ret = SPDC810CommandProvider.SPDC810List(ptr);
            // The result, without the unused end of the buffer, is written only on a positive
            // return. Otherwise the caller's string is left as it was.
            if (ret > 0) result = Encoding.UTF8.GetString(ptr, 0, len).TrimEnd('\0');
            return ret;
        }

        /// <summary>
        /// Returns SUCCESS or ERROR. A serial number is recorded only when the open gives a
        /// non-negative handle.
        /// </summary>
        public int OpenDevice(string serialNo, int baudRate = 115200, int timeout = 3)
        {
            int ret = 0;
            try
            {
                // Closing first stops any running queue thread and releases the previous handle
                // before a new one is taken, so reopening never leaves two open.
                TryCloseDevice();
                if ((ThorlabsProduct.ProductName == "SPDC810N")||(ThorlabsProduct.ProductName == "SPDC1550N"))
                {
                    deviceHandle = SPDC810NCommandProvider.SPDC810Open(serialNo, baudRate);
                }
                else
                {
                    deviceHandle = SPDC810CommandProvider.SPDC810Open(serialNo, baudRate);
                }

                // A handle of 0 counts as valid, and only negative values mean the open failed.
                if (deviceHandle >= 0)
                {
                    SerialNO = serialNo;
                    // The queue thread starts only after the handle and serial number are set.
                    StartQueueThread();
                    return SUCCESS;
                }
                else
                {
                    SerialNO = "";
                    return ERROR;
                }
            }
            catch (Exception)
            {
                SerialNO = "";
                ret = ERROR;
            }
            return ret;
        }


        /// <summary>
        /// Only a negative result counts as failure here, unlike the other getters, which need
        /// exactly 0. On the non-N command set there is no display text, so statusDisplay is set to
        /// "".
        /// </summary>
        public void GetStatus(ref double current, ref double power, ref double tempS, ref double tempD,
                                   ref ushort errFlag, ref string statusString, ref string statusDisplay)
        {
            double _current = 0;
            double _power = 0;
            double _tempS = 0;
            double _tempD = 0;
            ushort _errFlag = 0;
            String _statusString = "";
            String _statusDisplay = "";
            int result = 0;

            if ((ThorlabsProduct.ProductName == "SPDC810N") || (ThorlabsProduct.ProductName == "SPDC1550N"))
            {
                result = Invoke(() => SPDC810NCommandProvider.SPDC810GetStatus(ref _current, ref _power, ref _tempS, ref _tempD, ref _errFlag, ref _statusString, ref _statusDisplay));
            }
            else
            {
                result = Invoke(() => SPDC810CommandProvider.SPDC810GetStatus(ref _current, ref _power, ref _tempS, ref _tempD, ref _errFlag, ref _statusString));
            }

            // The check runs before any output is written, so on an exception every ref argument
            // keeps its earlier value.
            if (result < 0)
            {
                throw new Exception("GetStatus Failed");
            }

            current = _current;
            power = _power;
            tempS = _tempS;
            tempD = _tempD;
            errFlag = _errFlag;
            statusString = _statusString;
            statusDisplay = _statusDisplay;
        }

        /// <summary>
        /// Never throws. Any non-zero result sets both strings to "N/A".
        /// </summary>
        public void GetUpTimers(ref string powerUP, ref string powerLD)
        {
            string _powerUP = "";
            string _powerLD = "";
            int result = 0;

            if ((ThorlabsProduct.ProductName == "SPDC810N") || (ThorlabsProduct.ProductName == "SPDC1550N"))
            {
                result = Invoke(() => SPDC810NCommandProvider.SPDC810GetUpTimers(ref _powerUP, ref _powerLD));
            }
            else
            {
                result = Invoke(() => SPDC810CommandProvider.SPDC810GetUpTimers(ref _powerUP, ref _powerLD));
            }

            if (result == 0)
            {
                powerUP = _powerUP;
                powerLD = _powerLD;
            }
            else
            {
                powerUP = "N/A";
                powerLD = "N/A";
            }
        }

        /// <summary>
        /// Always uses the non-N command set.
        /// </summary>
        public void GetLimits(ref string warn, ref string soft, ref string clip, ref string poti)
        {
            string _warn = "";
            string _soft = "";
            string _clip = "";
            string _poti = "";

            int result = Invoke(() => SPDC810CommandProvider.SPDC810GetLimits(ref _warn, ref _soft, ref _clip, ref _poti));
            if (result == 0)
            {
                warn = _warn;
                soft = _soft;
                clip = _clip;
                poti = _poti;
            }
            else
            {
                throw new Exception("GetLimits Failed");
            }
        }

        /// <summary>
        /// Only the N products have a firmware query. Other products get "N/A" at once without
        /// contacting the device.
        /// </summary>
        public void GetFirmwareVersion(ref string value)
        {
            string _value = "";
            int result = 0;
            if ((ThorlabsProduct.ProductName == "SPDC810N") || (ThorlabsProduct.ProductName == "SPDC1550N"))
            {
                result = Invoke(() => SPDC810NCommandProvider.SPDC810GetFirmwareVersion(ref _value));
            }
            else
            {
                value = "N/A";
                return;
            }
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                value = "N/A";
            }
        }
        /// <summary>
        /// GetStatusChannel, GetStatusSupply, GetID and GetSerialNumber always use the non-N
        /// command set, and each throws on any non-zero result.
        /// </summary>
        public void GetStatusChannel(ref string value)
        {
            string _value = "";
            int result = Invoke(() => SPDC810CommandProvider.SPDC810GetStatusChannel(ref _value));
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                throw new Exception("GetStatusChannel Failed");
            }
        }

        public void GetStatusLaser(ref string value)
        {
            string _value = "";
            int result = 0;

            if ((ThorlabsProduct.ProductName == "SPDC810N") || (ThorlabsProduct.ProductName == "SPDC1550N"))
            {
                result = Invoke(() => SPDC810NCommandProvider.SPDC810GetStatusLaser(ref _value));
            }
            else
            {
                result = Invoke(() => SPDC810CommandProvider.SPDC810GetStatusLaser(ref _value));
            }
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                throw new Exception("GetStatusLaser Failed");
            }
        }

        public void GetStatusSupply(ref string value)
        {
            string _value = "";
            int result = Invoke(() => SPDC810CommandProvider.SPDC810GetStatusSupply(ref _value));
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                throw new Exception("GetStatusSupply Failed");
            }
        }

        public void GetID(ref string value)
        {
            string _value = "";
            int result = Invoke(() => SPDC810CommandProvider.SPDC810GetID(ref _value));
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                throw new Exception("GetID Failed");
            }
        }

        /// <summary>
        /// Throws on the first failing step, so later steps are skipped.
        /// </summary>
        public void TurnLaserOn()
        {
            string _value = "";
            int result = 0;

            if ((ThorlabsProduct.ProductName == "SPDC810N") || (ThorlabsProduct.ProductName == "SPDC1550N"))
            {
                result = Invoke(() => SPDC810NCommandProvider.SPDC810TurnLaserOn());
                if (result != 0)
                {
                    throw new Exception("TurnLaserOn Failed");
                }
            }
            else
            {
                result = Invoke(() => SPDC810CommandProvider.SPDC810TurnLaserOn());
                if (result != 0)
                {
                    throw new Exception("TurnLaserOn Failed");
                }

                // On the non-N command set, the laser status is read after switching on, and a
                // failed read raises its own exception.
                result = Invoke(() => SPDC810CommandProvider.SPDC810GetStatusLaser(ref _value));
                if (result != 0)
                {
                    throw new Exception("GetStatusLaser Failed");
                }
            }

        }
        /// <summary>
        /// When not connected nothing is sent and ret stays 0, so the call returns quietly instead
        /// of throwing. SetTalkLevelUsual, SetEhcoOn and both display methods behave the same way.
        /// </summary>
        public void TurnLaserOff()
        {
            int ret = 0;
            if (IsConnected)
            {
                if ((ThorlabsProduct.ProductName == "SPDC810N") || (ThorlabsProduct.ProductName == "SPDC1550N"))
                {
                    ret = Invoke(() => SPDC810NCommandProvider.SPDC810TurnLaserOff());
                }
                else
                {
                    ret = Invoke(() => SPDC810CommandProvider.SPDC810TurnLaserOff());
                }
            }

            if (ret != 0)
            {
                throw new Exception("TurnLaserOff Failed");
            }
        }

        public void SetTalkLevelUsual()
        {
            int ret = 0;
            if (IsConnected)
            {
                ret = Invoke(() => SPDC810CommandProvider.SPDC810SetTalkLevelUsual());
            }

            if (ret != 0)
            {
                throw new Exception("SetTalkLevelUsual Failed");
            }
        }

        public void SetEhcoOn()
        {
            int ret = 0;
            if (IsConnected)
            {
                ret = Invoke(() => SPDC810CommandProvider.SPDC810SetEhcoOn());
            }

            if (ret != 0)
            {
                throw new Exception("SetEhcoOn Failed");
            }
        }

        /// <summary>
        /// The command's return value is never checked. Only an exception is caught, and it is
        /// logged, not rethrown, so callers never learn of a failure. DisableChannel works the same
        /// way.
        /// </summary>
        public void EnableChannel(int channel)
        {
            try
            {
                if (IsConnected)
                {
                    Invoke(() => SPDC810CommandProvider.SPDC810EnableChannel(channel));
                }
            }
            catch (Exception)
            {
                Log.WriteLog("EnableChannel Failed");
            }
        }

        public void DisableChannel(int channel)
        {
            try
            {
                if (IsConnected)
                {
                    Invoke(() => SPDC810CommandProvider.SPDC810DisableChannel(channel));
                }
            }
            catch (Exception)
            {
                Log.WriteLog("DisableChannel Failed");
            }
        }

        public void GetSerialNumber(ref string value)
        {
            string _value = "";
            int result = Invoke(() => SPDC810CommandProvider.SPDC810GetSerialNumber(ref _value));
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                throw new Exception("GetSerialNumber Failed");
            }
        }

        /// <summary>
        /// Always uses the N command set's display-status call.
        /// </summary>
        public void GetDisplayMode(ref string value)
        {
            string _value = "";
            int result = Invoke(() => SPDC810NCommandProvider.SPDC810GetStatusDisplay(ref _value));
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                throw new Exception("GetDisplayMode Failed");
            }
        }

        /// <summary>
        /// Always uses the N command set. On failure the exception text says GetStatusTemperature,
        /// not the method's name.
        /// </summary>
        public void GetCrystalTemperature(ref double value)
        {
            double _value = 0;
            int result = Invoke(() => SPDC810NCommandProvider.SPDC810GetCrystalTemperature(ref _value));
            if (result == 0)
            {
                value = _value;
            }
            else
            {
                throw new Exception("GetStatusTemperature Failed");
            }
        }

        /// <summary>
        /// On the N products the channel argument is ignored and only the power is sent. Example:
        /// SetPumpPower(2, 5.0) sends 5.0 alone on an SPDC1550N, but channel 2 and 5.0 on another
        /// product.
        /// </summary>
        public void SetPumpPower(int channel, double power)
        {
            int result = 0;

            if ((ThorlabsProduct.ProductName == "SPDC810N") || (ThorlabsProduct.ProductName == "SPDC1550N"))
            {
                result = Invoke(() => SPDC810NCommandProvider.SPDC810SetPumpPower(power));
            }
            else
            {
                result = Invoke(() => SPDC810CommandProvider.SPDC810SetPumpPower(channel, power));
            }

            if (result != 0)
            {
                throw new Exception("SPDC810SetPumpPower Failed");
            }
        }

        /// <summary>
        /// Always uses the N command set, whatever the product name.
        /// </summary>
        public void SetCrystalTemp(double temperature)
        {
            int result = Invoke(() => SPDC810NCommandProvider.SPDC810SetCrystalTemp(temperature));
            if (result != 0)
            {
                throw new Exception("SPDC810SetCrystalTemp Failed");
            }
        }

        /// <summary>
        /// Reads the saved pump power as text from the non-N command set, while GetPumpPower reads
        /// a number from the N command set.
        /// </summary>
        public void GetSavedPumpPower(ref string power)
        {
            string _power = "";
            int result = Invoke(() => SPDC810CommandProvider.SPDC810SavedGetPumpPower(ref _power));
            if (result == 0)
            {
                power = _power;
            }
            else
            {
                throw new Exception("GetSavedPumpPower Failed");
            }
        }

        public void GetPumpPower(ref double power)
        {
            double _power = 0;
            int result = Invoke(() => SPDC810NCommandProvider.SPDC810GetPumpPower(ref _power));
            if (result == 0)
            {
                power = _power;
            }
            else
            {
                throw new Exception("GetPumpPower Failed");
            }
        }
        /// <summary>
        /// Maps a CLR type to BaseType: void, Int32, double, string, or any enum. Any other type,
        /// such as float or Int64, throws.
        /// </summary>
        private static BaseType ConvertToBaseType(Type t)
        {
            if (t == typeof(void))
                return BaseType.Void;
            if (t == typeof(Int32))
                return BaseType.Int;
            if (t == typeof(double))
                return BaseType.Double;
            if (t == typeof(string))
                return BaseType.String;
            if (t.IsEnum)
                return BaseType.Enum;

            throw new Exception("Unknown type");
        }

        /// <summary>
        /// Always uses the N command set's display commands, and the internal access limits callers
        /// to this assembly.
        /// </summary>
        internal void TurnDisplayOff()
        {
            int ret = 0;
            if (IsConnected)
            {
                ret = Invoke(() => SPDC810NCommandProvider.SPDC810NTurnDisplayOff());
            }
            if (ret != 0)
            {
                throw new Exception("TurnDisplayOff Failed");
            }
        }

        internal void TurnDisplayOn()
        {
            int ret = 0;
            if (IsConnected)
            {
                ret = Invoke(() => SPDC810NCommandProvider.SPDC810NTurnDisplayOn());
            }
            if (ret != 0)
            {
                throw new Exception("TurnDisplayOn Failed");
            }
        }
    }
}
