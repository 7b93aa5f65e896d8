/*
 * Drives the device over one shared serial port using text commands and parses its space-separated
 * replies. Queries go through WriteWithResponse, which writes a command, polls for a reply line
 * within a millisecond timeout and returns its tokens. Getters copy a token or parse a number into
 * their ref arguments. Queries return 0 on success and -1 on failure, while SPDC810Open and
 * SPDC810Close return 1. SPDC810List probes every port and leaves the port closed, so SPDC810Open
 * must come before other commands. Calls must not overlap, because they share the port.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;

namespace Thorlabs.Device.Plugin.Model
{
    public class SPDC810NCommandProvider
    {
		private static DeviceInfo deviceInfo = new DeviceInfo();
        /// <summary>
        /// The one port that every method uses; the reference never changes, but SPDC810Open and
        /// SPDC810List reset its name, baud rate and timeout.
        /// </summary>
        private static readonly SerialPort comPort = new SerialPort();

        #region private static method
        /// <summary>
        /// Parses the number that follows a command echo. With data ["ld0curr", "12.5"], data is
        /// replaced by data[1] split on the echo, giving ["12.5"], and value becomes 12.5, read
        /// with the invariant culture. The result is 0 on every path, so a missing or non-numeric
        /// token is only logged and value stays as it was passed in.
        /// </summary>
        private static int ResponseStringToNumber(ref double value, ref string[] data, string response, string split)
        {
            int rslt = 0;
            try
            {
                // If the first token lacks the echo, data is left unchanged and nothing is parsed.
                if (data[0].Contains(response))
                {
                    data = data[1].Split(new string[] { response }, StringSplitOptions.None);
                }
                else
                {
                    return rslt;
                }
            }
            catch (Exception)
            {
                // A one-token reply makes data[1] throw, which ends the parse here.
                Log.WriteLog("ResponseStringToNumber Exception: " + data);
                Log.WriteLog(data != null && data.Length > 1 ? data[1] : "");

                return rslt;
            }

            try
            {
                value = Convert.ToDouble(data[0], CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                Log.WriteLog("String to Number " + response + data[0]);
                Log.WriteLog(e.Message);
            }
            return rslt;
        }
        /// <summary>
        /// Returns 0 once a usable reply line arrives within timeout milliseconds. Returns -1 if
        /// the port is closed, a write fails, or no usable line arrives in time. data is replaced
        /// only when a CR-terminated line is read.
        /// </summary>
        private static int WriteWithResponse(string command, ref string[] data, int timeout = 100)
        {
            // A closed port fails at once with -1, and nothing is sent.
            if (!comPort.IsOpen)
            {
                Log.WriteLog("Port " + comPort.PortName + " is not open");
                return -1;
            }

            try
            {
                comPort.WriteLine(command);
            }
            catch (Exception e)
            {
                Log.WriteLog("Error writing to port " + comPort.PortName + ": " + e.Message);
                return -1;
            }

            Stopwatch watch = new Stopwatch();
            watch.Start();
            // Busy-polls the port. The stopwatch is checked only between reads, so one ReadLine
            // waiting for a line ending can run past timeout; it is bounded only by the port's
            // ReadTimeout.
            while (watch.ElapsedMilliseconds < timeout)
            {
                if (comPort.BytesToRead > 0)
                {
                    string line = comPort.ReadLine();
                    // ReadLine strips the "\n" of a CRLF reply, so a trailing "\r" marks a
                    // complete reply: "gloc 2.5\r" becomes data ["gloc", "2.5"].
                    if (line.EndsWith("\r"))
                    {
                        data = line.Substring(0, line.Length - 1).Split(' ');
                        return 0;
                    }
                    // The banner line counts as success but leaves data untouched; callers see
                    // this because their data[0] is still the empty seed.
                    if (line == "THORLABS - SPDC")
                        return 0;
                }
            }
            // Reached only after timeout has elapsed: a bare newline is sent, and a failed write
            // returns -1.
            try
            {
                comPort.WriteLine("\n");
            }
            catch (Exception e)
            {
                Log.WriteLog("Error writing to port " + comPort.PortName + ": " + e.Message);
                return -1;
            }
            while (watch.ElapsedMilliseconds < timeout)
            {
                if (comPort.BytesToRead > 0)
                {
                    if (comPort.ReadLine().Trim() == "THORLABS - SPDC")
                        return 0;
                }
            }
            return -1;
        } 

        /// <summary>
        /// Reads four limit fields from one reply, split on spaces. Tokens 1 to 4 must carry the
        /// WARN:, SOFT:, CLIP: and POTI: prefixes in that order. A missing token, or any token
        /// without its prefix, gives -1.
        /// </summary>
        private static int SPDC810ShowLimit(ref string warn, ref string soft, ref string clip, ref string poti)
        {
            string[] result = new string[] { "" };

            const string cmd = "sh limit\r\n";

            const string rmWARN = "WARN:";
            const string rmSOFT = "SOFT:";
            const string rmCLIP = "CLIP:";
            const string rmPOTI = "POTI:";

            int err = WriteWithResponse(cmd, ref result, 100);
            // A banner-only reply leaves result[0] empty, so the method returns 0 with all four
            // outputs unchanged.
            if ((err == 0) & (result[0] != ""))
            {
                if (result.Length < 5)
                    return -1;
                // Token 0 is never checked. Fields are checked one by one, so fields before a bad
                // one are already written when -1 comes back: a good WARN: token and a bad SOFT:
                // token set warn only.
                if (result[1].Contains(rmWARN))
                {
                    // "WARN:80" split on "WARN:" gives ["", "80"], so warn becomes "80".
                    var tempWarn = result[1].Split(new string[] { rmWARN }, StringSplitOptions.None);
                    warn = tempWarn[1];
                }
                else
                    return -1;

                if (result[2].Contains(rmSOFT))
                {
                    var tempSoft = result[2].Split(new string[] { rmSOFT }, StringSplitOptions.None);
                    soft = tempSoft[1];
                }
                else
                    return -1;

                if (result[3].Contains(rmCLIP))
                {
                    var tempClip = result[3].Split(new string[] { rmCLIP }, StringSplitOptions.None);
                    clip = tempClip[1];
                }
                else
                    return -1;

                if (result[4].Contains(rmPOTI))
                {
                    var tempPoti = result[4].Split(new string[] { rmPOTI }, StringSplitOptions.None);
                    poti = tempPoti[1];
                }
                else
                    return -1;
            }
            return err;
        }
        /// <summary>
        /// Returns the token after "ontime". Success requires that the first token contains
        /// "ontime" and that a second token follows.
        /// </summary>
        private static int SPDC810ShowTimer(ref string laserUP)
        {
            string[] result = new string[] { "" };

            const string cmd = "ontime\r\n";

            const string rmLaserUP = "ontime";

            int err = WriteWithResponse(cmd, ref result, 100);
            // A banner-only reply skips the check and returns 0 with laserUP unchanged.
            if ((err == 0) & (result[0] != ""))
            {
                if (result[0].Contains(rmLaserUP) && result.Length > 1)
                {
                    laserUP = result[1];
                }
                else
                    return -1;
            }

            return err;
        }
        /// <summary>
        /// Sends the reset command and discards the reply, returning only the transfer code.
        /// </summary>
        private static int SPDC810Reset()
        {
            string[] data = new string[] { "" };
            const string reset = "reset ch 1\r\n";
            return WriteWithResponse(reset, ref data, 100);
        }

        /// <summary>
        /// As with SPDC810Reset, the reply tokens are dropped and only the transfer code is
        /// returned.
        /// </summary>
        private static int SPDC810StatusUpTime()
        {
            string[] data = new string[] { "" };
            const string status = "sta up\r\n";
            return WriteWithResponse(status, ref data, 100);
        }
        /// <summary>
        /// The return code covers only the exchange; a reply that fails to parse still returns 0
        /// and leaves value unchanged.
        /// </summary>
        private static int SPDC810ShowCurrent(ref double value)
        {
            string[] data = new string[] { "" };
            const string current = "ld0curr\r\n";
            const string response = "ld0curr";
            const string splitme = " ";
            int err = WriteWithResponse(current, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                ResponseStringToNumber(ref value, ref data, response, splitme);
            }
            return err;
        }
        /// <summary>
        /// Waits only 60 ms for the reply, while SPDC810GetPumpPower waits 100 ms for the same gloc
        /// command.
        /// </summary>
        private static int SPDC810ShowPower(ref double value)
        {
            string[] data = new string[] { "" };
            const string power = "gloc\r\n";
            const string response = "gloc";
            const string splitme = " ";
            int err = WriteWithResponse(power, ref data, 60);
            if ((err == 0) & (data[0] != ""))
            {
                ResponseStringToNumber(ref value, ref data, response, splitme);
            }
            return err;
        }
        /// <summary>
        /// Same 60 ms parse pattern as SPDC810ShowPower; SPDC810GetStatus passes its tempS argument
        /// here.
        /// </summary>
        private static int SPDC810ShowTempCrystal(ref double value)
        {
            string[] data = new string[] { "" };
            const string tempS = "tec1temp\r\n";
            const string response = "tec1temp";
            const string splitme = " ";
            int err = WriteWithResponse(tempS, ref data, 60);
            if ((err == 0) & (data[0] != ""))
            {
                ResponseStringToNumber(ref value, ref data, response, splitme);
            }
            return err;
        }
        /// <summary>
        /// Same 60 ms pattern; SPDC810GetStatus passes its tempD argument here.
        /// </summary>
        private static int SPDC810ShowTempDiode(ref double value)
        {
            string[] data = new string[] { "" };
            const string tempD = "tec0temp\r\n";
            const string response = "tec0temp";
            const string splitme = " ";
            int err = WriteWithResponse(tempD, ref data, 60);
            if ((err == 0) & (data[0] != ""))
            {
                ResponseStringToNumber(ref value, ref data, response, splitme);
            }
            return err;
        } 
        #endregion

        #region externed interface
        /// <summary>
        /// Same query as SPDC810ShowPower with a 100 ms wait; value changes only when a parsable
        /// number follows the gloc echo.
        /// </summary>
        public static int SPDC810GetPumpPower(ref double value)
        {
            string[] data = new string[] { "" };
            const string power = "gloc\r\n";
            const string response = "gloc";
            const string splitme = " ";
            int err = WriteWithResponse(power, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                ResponseStringToNumber(ref value, ref data, response, splitme);
            }
            return err;
        }
        /// <summary>
        /// Sends the talk-level command and returns only the transfer code; the reply tokens are
        /// discarded.
        /// </summary>
        public static int SPDC810SetTalkLevelUsual()
        {
            string[] data = new string[] { "" };
            const string talk = "talk usual\r\n";
            return WriteWithResponse(talk, ref data, 100);
        }
        /// <summary>
        /// Sends the command string exactly as written and returns only the transfer code.
        /// </summary>
        public static int SPDC810SetEhcoOn()
        {
            string[] data = new string[] { "" };
            const string echo = "ehco on\r\n";
            return WriteWithResponse(echo, ref data, 100);
        }
        /// <summary>
        /// Queries current, diode temperature, crystal temperature, power, status and display in
        /// that order, and returns the first nonzero code. Outputs filled before a failure keep
        /// their new values, and later ones stay as passed in.
        /// </summary>
        public static int SPDC810GetStatus(ref double current, ref double power,
                            ref double tempS, ref double tempD,
                            ref ushort errFlag,
                            ref string deviceStatus,
                            ref string displayStatus)
        {
            int err;
            string laserStatus = "";
            err = SPDC810ShowCurrent(ref current);
            if (err != 0)
                return err;

            err = SPDC810ShowTempDiode(ref tempD);
            if (err != 0)
                return err;

            err = SPDC810ShowTempCrystal(ref tempS);
            if (err != 0)
                return err;

            err = SPDC810ShowPower(ref power);
            if (err != 0)
                return err;

            err = SPDC810GetStatus(ref laserStatus);
            if (err != 0)
                return err;
            // laserStatus stays empty unless a parsed status reply set it to "PASS", so a
            // banner-only reply also flags an error. errFlag and deviceStatus are written only on
            // failure and never cleared, so callers must preset them.
            if (laserStatus != "PASS")
            {
                deviceStatus = "Laser Diode Current Error";
                errFlag = 1;
            }
            

            err = SPDC810GetStatusDisplay(ref displayStatus);
            if (err != 0)
                return err;

            return 0;
        }

        /// <summary>
        /// Numeric query with a 100 ms wait; value changes only when a number follows the gcot
        /// echo.
        /// </summary>
        public static int SPDC810GetCrystalTemperature(ref double value)
        {
            string[] data = new string[] { "" };
            const string temp = "gcot\r\n";
            const string response = "gcot";
            const string splitme = " ";
            int err = WriteWithResponse(temp, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                ResponseStringToNumber(ref value, ref data, response, splitme);
            }
            return err;
        }
        public static int SPDC810GetStatusSupply(ref string value)
        {
            string[] data = new string[] { "" };
            const string sup = "sta supp\r\n";
            int err = WriteWithResponse(sup, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    // Copies the second reply token. On a one-token reply, the
                    // IndexOutOfRangeException is logged and the method still returns 0 with value
                    // unchanged. The laser, channel, display, error, serial-number and id getters
                    // work the same way.
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStatusSupply " + e.Message);
                }
            }
            return err;
        }
        public static int SPDC810GetStatusLaser(ref string value)
        {
            string[] data = new string[] { "" };
            const string sup = "ldstat\r\n";
            int err = WriteWithResponse(sup, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStatusLaser " + e.Message);
                }
            }
            return err;
        }
        public static int SPDC810GetStatusChannel(ref string value)
        {
            string[] data = new string[] { "" };
            const string cmd = "sta ch 1\r\n";
            int err = WriteWithResponse(cmd, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStatusChannel" + e.Message);
                }
            }
            return err;
        }
        public static int SPDC810GetStatus(ref string value)
        {
            string[] data = new string[] { "" };
            const string cmd = "stat\r\n";
            int err = WriteWithResponse(cmd, ref data, 100);
            // Any parsed reply sets value to "PASS" whatever its tokens are; a banner-only reply
            // or a failed exchange leaves value as passed in.
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    value = "PASS";
                }
                catch (FormatException e)
                {
                    Log.WriteLog("SPDC810GetStatus " + e.Message);
                }
            }
            return err;
        }
        public static int SPDC810GetStatusDisplay(ref string value)
        {
            string[] data = new string[] { "" };
            const string cmd = "ds\r\n";
            int err = WriteWithResponse(cmd, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStatusDisplay " + e.Message);
                }
            }
            return err;
        }
        /// <summary>
        /// The display and laser switches send a fixed command and return only the transfer code.
        /// </summary>
        public static int SPDC810NTurnDisplayOn()
        {
            string[] data = new string[] { "" };
            const string cmd = "de\r\n";
            return WriteWithResponse(cmd, ref data, 100);
        }
        public static int SPDC810NTurnDisplayOff()
        {
            string[] data = new string[] { "" };
            const string cmd = "dd\r\n";
            return WriteWithResponse(cmd, ref data, 100);
        }
        public static int SPDC810TurnLaserOn()
        {
            string[] data = new string[] { "" };
            const string cmd = "le\r\n";
            Log.WriteLog("Laser ON  time: ");
            return WriteWithResponse(cmd, ref data, 100);
        }
        public static int SPDC810TurnLaserOff()
        {
            string[] data = new string[] { "" };
            const string cmd = "ld\r\n";
            Log.WriteLog("Laser OFF time: ");
            return WriteWithResponse(cmd, ref data, 100);
        }
        /// <summary>
        /// Builds, for example, "en 2 \r\n" for channel 2, with a space before the line ending;
        /// channel is inserted as given, without any check.
        /// </summary>
        public static int SPDC810EnableChannel(int channel)
        {
            string[] data = new string[] { "" };
            string cmd = "en " + channel + " \r\n";
            return WriteWithResponse(cmd, ref data, 100);
        }
        /// <summary>
        /// Same form as SPDC810EnableChannel: channel 3 gives "di 3 \r\n".
        /// </summary>
        public static int SPDC810DisableChannel(int channel)
        {
            string[] data = new string[] { "" };
            string cmd = "di " + channel + " \r\n";
            return WriteWithResponse(cmd, ref data, 100);
        }
        public static int SPDC810SetPumpPower(double power)
        {
            string[] data = new string[] { "" };
            // The double is formatted with a decimal point, for example "sloc 2.5", whatever the
            // machine's culture.
            string cmd = "sloc " + power.ToString(CultureInfo.InvariantCulture) + "\r\n";
            return WriteWithResponse(cmd, ref data, 100);
        }
        public static int SPDC810SetCrystalTemp(double temperature)
        {
            string[] data = new string[] { "" };
            // Uses invariant formatting as in SPDC810SetPumpPower, so 35.5 becomes "scot 35.5"
            // even under a culture with a decimal comma.
            string cmd = "scot " + temperature.ToString(CultureInfo.InvariantCulture) + "\r\n";
            return WriteWithResponse(cmd, ref data, 100);
        }
        public static int SPDC810GetError(ref string value)
        {
            string[] data = new string[] { "" };
            const string cmd = "err\r\n";
            int err = WriteWithResponse(cmd, ref data, 100);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetError " + e.Message);
                }
            }
            return err;
        }
        /// <summary>
        /// Takes the fifth comma-separated field of the second space-separated token of the idn?
        /// reply. A reply with too few tokens or fields is only logged.
        /// </summary>
        public static int SPDC810GetFirmwareVersion(ref string value)
        {
            // Seeded with a space rather than an empty string, so a banner-only reply passes the
            // check below; the data[1] access then throws and the exception is logged.
            string[] data = new string[] { " " };
            const string cmd = "idn?\r\n";
            int err = WriteWithResponse(cmd, ref data);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    // Example: a token "a,b,c,d,e" gives "e". With fewer than five fields, value
                    // keeps the whole token when the exception is logged.
                    value = data[1];
                    string[] ctstrings = value.Split(new char[] { ',' });
                    value = ctstrings[4];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetFirmwareVersion " + e.Message);
                }
            }
            return err;
        }
        /// <summary>
        /// Returns 1 on success and -1 on failure, unlike the 0 and -1 of the query methods.
        /// </summary>
        public static int SPDC810Open(string port, int nBaud)
        {
            // Call only with the port closed, because SerialPort refuses a PortName change on an
            // open port and this line is outside the try.
            comPort.PortName = port;
            comPort.BaudRate = nBaud;
            try
            {
                comPort.Open();
            }
            catch (Exception e)
            {
                Log.WriteLog("Unable to open " + comPort.PortName + ": " + e.Message);
                return -1;
            }
            return 1;
        }
        /// <summary>
        /// Always returns 1; a failure to close is only logged.
        /// </summary>
        public static int SPDC810Close()
        {
            try
            {
                comPort.Close();
            }
            catch
            {
                Log.WriteLog(string.Format("ERROR in Closing {0} -- UnKnown ERROR,port", 0));
            }
            return 1;
        }
        /// <summary>
        /// Probes every COM port and returns how many matching replies were found. It writes a
        /// comma-terminated list of entries into b as bytes in the system default encoding. The
        /// shared port is left closed at 115200 baud with a 3500 ms read timeout, named after the
        /// last port probed.
        /// </summary>
        public static int SPDC810List(byte[] b)
        {
            string data = "";
            string[] ibeam = { "-SMART-" };
            string[] seps = { "," };
            int device_num = 0;
            comPort.BaudRate = 115200;
            comPort.ReadTimeout = 3500;

            String[] ports = SerialPort.GetPortNames();
            string all_device = string.Empty;
            if (ports != null)
            {
                foreach (string port in ports)
                {
                    comPort.PortName = port;
                    
                    try
                    {
                        comPort.Close();
                        comPort.Open();
                    }
                    catch
                    {
                        // A port that cannot be opened shows a message box and is skipped, and the
                        // scan goes on with the next name.
                        System.Windows.MessageBox.Show("ERROR in Opening Serial PORT -- UnKnown ERROR");
                        continue;
                    }

                    if (comPort.IsOpen)
                        comPort.WriteLine("idn?\r\n");

                    // data is the text that ReadIdentifyReply returns after the identify query,
                    // given the 3500 ms read timeout.
                    data = SPDC810CommandProvider.ReadIdentifyReply(comPort, comPort.ReadTimeout);
                    // The three model checks are independent, so a reply that matches two markers
                    // is counted twice.
                    if (data.Contains("iBEAM-SMART"))
                    {
                        // The last seven characters are dropped and the rest is split on the
                        // separator in ibeam; t[1] fills both {0} slots of the entry.
                        string[] t = data.Remove(data.Length - 7).Split(ibeam, StringSplitOptions.RemoveEmptyEntries);
                        device_num++;
                        all_device = all_device + string.Format("SN{0},{0}&SPDC810&SPDC810&Thorlabs&{1}&COM,", t[1], port);
                        var temp = System.Text.Encoding.Default.GetBytes(all_device);
                        // Each match copies the whole accumulated list into b from index 0, so b
                        // ends with every entry found so far. b must be long enough for that, and
                        // bytes past the copied length keep their old content.
                        Array.Copy(temp, b, temp.Length);
                    }
                    if (data.Contains("SPDC810N"))
                    {
                        // The reply is split on commas, and the third field t[2] fills the SN part
                        // of the entry.
                        string[] t = data.Split(seps, StringSplitOptions.RemoveEmptyEntries);
                        device_num++;
                        all_device = all_device + string.Format("SN{0},SPDC810N&Thorlabs&{1},", t[2], port);
                        var temp = System.Text.Encoding.Default.GetBytes(all_device);
                        // Also sets the product name that OnSaveProfile writes into saved
                        // profiles; when several devices match, the last port probed wins.
                        ThorlabsProduct.ProductName = "SPDC810N";
                        Array.Copy(temp, b, temp.Length);
                    }
                    if (data.Contains("SPDC1550N"))
                    {
                        string[] t = data.Split(seps, StringSplitOptions.RemoveEmptyEntries);
                        device_num++;
                        all_device = all_device + string.Format("SN{0},SPDC1550N&Thorlabs&{1},", t[2], port);
                        var temp = System.Text.Encoding.Default.GetBytes(all_device);
                        ThorlabsProduct.ProductName = "SPDC1550N";
                        Array.Copy(temp, b, temp.Length);
                    }

                    // Each probed port is closed again, so no port stays open after the scan.
                    comPort.Close();
                }
            }
            return device_num;
        }
       
        public static int SPDC810GetLimits(ref string warn, ref string soft, ref string clip, ref string poti)
        {
            return SPDC810ShowLimit(ref warn, ref soft, ref clip, ref poti);
        }
        /// <summary>
        /// Only laserUP is filled, from the ontime reply, and powerUP stays as passed in.
        /// </summary>
        public static int SPDC810GetUpTimers(ref string powerUP, ref string laserUP)
        {
            return SPDC810ShowTimer(ref laserUP);
        }

        public static int SPDC810GetSerialNumber(ref string value)
        {
            string[] data = new string[] { "" };
            const string cmd = "serial\r\n";
            // Uses the default 100 ms wait and takes the second reply token, with the same
            // one-token handling as SPDC810GetStatusSupply.
            int err = WriteWithResponse(cmd, ref data);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetSerialNumber " + e.Message);
                }
            }
            return err;
        }
        public static int SPDC810GetID(ref string value)
        {
            string[] data = new string[] { "" };
            const string cmd = "id\r\n";
            int err = WriteWithResponse(cmd, ref data);
            if ((err == 0) & (data[0] != ""))
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetID " + e.Message);
                }
            }
            return err;
        }
        #endregion
    }
}
