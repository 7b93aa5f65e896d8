/*
 * Drives a laser controller through one shared static serial port using a text command protocol.
 * SPDC810Open or SPDC810List opens the port and checks the identify reply. Every later query goes
 * through WriteWithResponse, which sends one command line and collects reply text until the last
 * line is the prompt "CMD> ". The reply comes back split into lines in data. The public methods
 * take their value from data[1], either as raw text or parsed by ResponseStringToNumber as the
 * number between a prefix and a unit suffix. Command methods return 0 on success and -1 on a
 * closed port or timeout; Open, Close and List use their own codes.
 */
using System;
using System.Threading;
using System.IO.Ports;
using Thorlabs.Device.Shared;
using Thorlabs.Device.Shared.Common;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// All members are static, so the class holds a single device session at a time through comPort
    /// and callers need no instance.
    /// </summary>
    public class SPDC810CommandProvider
    {
        static DeviceInfo deviceInfo = new DeviceInfo();

        /// <summary>
        /// Parses the number in data[1] that sits between response and split. For data[1] = "LDC  =
        /// 123.4 mA", response "LDC  = " and split " mA", data becomes ["", "123.4 mA"], temp[0] is
        /// "123.4" and value becomes 123.4. It returns 0 on every path. When the prefix is missing,
        /// data is too short or the text is not a number, value keeps what the caller passed in and
        /// only the log records the problem.
        /// </summary>
        private static int ResponseStringToNumber(ref double value, ref string[] data, string response, string split)
        {
            int errCode = 0;
            try
            {
                if (data[1].Contains(response))
                {
                    data = data[1].Split(new string[] { response }, StringSplitOptions.None);
                }
                else
                {
                    return errCode;
                }
            }
            catch (Exception)
            {
                Log.WriteLog("ResponseStringToNumber Exception: " + data?.ToString());
                Log.WriteLog(data != null && data.Length > 1 ? data[1] : "");
                return errCode;
            }

            string[] temp = data[1].Split(new string[] { split }, StringSplitOptions.None);
            try
            {
                value = Convert.ToDouble(temp[0], CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                Log.WriteLog("String to Number " + response + temp[0]);
                Log.WriteLog(ex.Message);
            }
            return errCode;
        }

        /// <summary>
        /// Sends command, waits timeout ms, then polls until the last reply line is exactly
        /// "CMD&gt; ", and returns the reply split at line ends in data. A reply such as "sh
        /// cur\r\nLDC  = 1.5 mA\r\nCMD&gt; " becomes ["sh cur", "LDC  = 1.5 mA", "CMD&gt; "], which
        /// is why callers read data[1]. On timeout data[0] is cleared, and callers test data[0] !=
        /// "" as well as the return code.
        /// </summary>
        private static int WriteWithResponse(string command, ref string[] data, int timeout = 20)
        {
            string respond = "";
            // temp starts as data[0]; every caller passes { "" }, so the loop body runs at least
            // once.
            string temp = data[0];
            if (comPort.IsOpen)
                comPort.WriteLine(command);
            else
            {
                Log.WriteLog(string.Format("Unable to open {0}, port", 0));
                return -1;
            }

            // The first read waits this long; SPDC810ShowPower and both temperature queries pass
            // 60 ms instead of the default 20.
            Thread.Sleep(timeout);

            // The stopwatch starts after the pause, so the 5000 ms limit counts from the first
            // read, not from the write.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // Each pass adds what ReadExisting returned to what came before, so a reply split
            // across reads is kept whole.
            while (temp != "CMD> ")
            {
                try
                {
                    if (comPort.IsOpen)
                        respond += comPort.ReadExisting();
                }
                catch (FormatException e)
                {
                    Log.WriteLog("ReadExisting " + e.Message);
                    return -1;
                }

                try
                {
                    // The whole accumulated text is split again on each pass, so data always
                    // reflects everything received so far. "\r\n" is listed before "\n", so a CRLF
                    // pair gives one break and not an extra empty line.
                    data = respond.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                }
                catch (FormatException ex)
                {
                    Log.WriteLog("recData.Split " + ex.Message);
                    comPort.Close();
                    return -1;
                }



                // Only an exact final line "CMD> " ends the loop; text after the prompt, or a
                // prompt still arriving, keeps it polling.
                temp = data[data.Length - 1];
                // While the prompt is missing, a line break is sent and the loop pauses 30 ms;
                // that pause is the only wait between reads.
                if (temp != "CMD> ")
                    if (comPort.IsOpen)
                    {
                        comPort.WriteLine("\r\n");
                        Thread.Sleep(30);
                    }

                // A prompt that arrives on a pass after 5000 ms still yields -1, because this
                // check runs before the loop condition is tested again.
                if (sw.ElapsedMilliseconds > 5000)
                {
                    data[0] = "";
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Expects the prefixes WARN:, SOFT:, CLIP: and POTI: in data[1] to data[4], in that order,
        /// and stores the text after each one unparsed, e.g. "WARN:30.0" gives "30.0". At the first
        /// line missing its prefix it returns -1. Outputs already set keep their new values and
        /// later ones stay untouched.
        /// </summary>
        private static int SPDC810ShowLimit(ref string warn, ref string soft, ref string clip, ref string poti)
        {
            string szCommand = "sh limit\r\n";
            string[] data = new string[] { "" };
            string tempWarn = "WARN:";
            string tempSoft = "SOFT:";
            string tempClip = "CLIP:";
            string tempPoti = "POTI:";
            string[] temp;

            int errCode = WriteWithResponse(szCommand, ref data);

            if (errCode == 0 && data[0] != "")
            {
                if (data[1].Contains(tempWarn))
                {
                    temp = data[1].Split(new string[] { tempWarn }, StringSplitOptions.None);
                    warn = temp[1];
                }
                else
                {
                    return -1;
                }

                if (data[2].Contains(tempSoft))
                {
                    temp = data[2].Split(new string[] { tempSoft }, StringSplitOptions.None);
                    soft = temp[1];
                }
                else
                {
                    return -1;
                }

                if (data[3].Contains(tempClip))
                {
                    temp = data[3].Split(new string[] { tempClip }, StringSplitOptions.None);
                    clip = temp[1];
                }
                else
                {
                    return -1;
                }

                if (data[4].Contains(tempPoti))
                {
                    temp = data[4].Split(new string[] { tempPoti }, StringSplitOptions.None);
                    poti = temp[1];
                }
                else
                {
                    return -1;
                }
            }
            return errCode;
        }


        /// <summary>
        /// powerUP is the raw text after "PowerUP: ". laserUP is converted: the text after
        /// "LaserUP: ", up to the first "s", is read as seconds and shown as total hours, minutes
        /// and seconds. Returns -1 when either prefix is missing.
        /// </summary>
        private static int SPDC810ShowTimer(ref string powerUP, ref string laserUP)
        {
            string[] data = new string[] { "" };
            string szCommand = "sh tim\r\n";
            string tempPowerUP = "PowerUP: ";
            string tempLaserUP = "LaserUP: ";
            int errCode = WriteWithResponse(szCommand, ref data);

            if (errCode == 0 && data[0] != "")
            {
                if (data[1].Contains(tempPowerUP))
                {
                    powerUP = data[1];
                    string[] value = powerUP.Split(new string[] { tempPowerUP }, StringSplitOptions.None);
                    powerUP = value[1];
                }
                else
                {
                    return -1;
                }
                if (data[2].Contains(tempLaserUP))
                {
                    laserUP = data[2];
                    data = laserUP.Split(new string[] { tempLaserUP }, StringSplitOptions.None)[1].Split(new string[] { "s" }, StringSplitOptions.None);
                    TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(data[0]));
                    // Days are folded into hours, so the hour field keeps counting past 24. For
                    // example, 93784 s is 1 d 2 h 3 min 4 s and prints as "26h:03m:04s". D2 pads
                    // to two digits but prints 100 or more hours in full.
                    laserUP = string.Format("{0:D2}h:{1:D2}m:{2:D2}s", t.Days * 24 + t.Hours, t.Minutes, t.Seconds);
                }
                else
                {
                    return -1;
                }
            }
            return errCode;
        }


        /// <summary>
        /// Only the success of the exchange is returned; the reply text is not examined.
        /// SPDC810StatusUpTime works the same way.
        /// </summary>
        private static int SPDC810Reset()
        {
            string[] data = new string[] { "" };
            string szCommand = "reset ch 1\r\n";
            return WriteWithResponse(szCommand, ref data);
        }

        private static int SPDC810StatusUpTime()
        {
            string[] data = new string[] { "" };
            string szCommand = "sta up\r\n";
            return WriteWithResponse(szCommand, ref data);
        }
        /// <summary>
        /// Reads a line of the form "LDC  = &lt;number&gt; mA". value stays unchanged when the line
        /// is missing or unparsable, and the return code reflects only the serial exchange.
        /// </summary>
        private static int SPDC810ShowCurrent(ref double value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sh cur\r\n";
            string response = "LDC  = ";
            string split = " mA";

            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
            {
                ResponseStringToNumber(ref value, ref data, response, split);
            }
            return errCode;
        }

        /// <summary>
        /// SPDC810N and SPDC1550N are sent "gloc"; other products are sent "sh level power". Either
        /// way the second reply line is returned unparsed, and ch1Power stays unchanged when the
        /// reply has only one line.
        /// </summary>
        private static int SPDC810GetStartupPumpPower(ref string ch1Power)
        {
            string[] data = new string[] { "" };
            string szCommand = "sh level power\r\n";

            if (ThorlabsProduct.ProductName == "SPDC810N" || ThorlabsProduct.ProductName == "SPDC1550N")
            {
                szCommand = "gloc\r\n";
            }
           
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
            {
                try
                {
                    ch1Power = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStartupPumpPower " + e.Message);
                }
            }
            return errCode;
        }
        private static int SPDC810ShowPower(ref double value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sh pow\r\n";
            string response = "PIC  = ";
            string split = " uW";

            int errCode = WriteWithResponse(szCommand, ref data, 60);
            if (errCode == 0 && data[0] != "")
            {
                ResponseStringToNumber(ref value, ref data, response, split);
            }
            return errCode;
        }
        /// <summary>
        /// Shares the "TEMP = " prefix with SPDC810ShowTempDiode. The two differ in their command
        /// and in the suffix: one space before C here, two there.
        /// </summary>
        private static int SPDC810ShowTempSys(ref double value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sh temp sys\r\n";
            string response = "TEMP = ";
            string split = " C";
            int errCode = WriteWithResponse(szCommand, ref data, 60);
            if (errCode == 0 && data[0] != "")
            {
                ResponseStringToNumber(ref value, ref data, response, split);
            }
            return errCode;
        }
        private static int SPDC810ShowTempDiode(ref double value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sh temp\r\n";
            string response = "TEMP = ";
            string split = "  C";
            int errCode = WriteWithResponse(szCommand, ref data, 60);
            if (errCode == 0 && data[0] != "")
            {
                ResponseStringToNumber(ref value, ref data, response, split);
            }
            return errCode;
        }


        /// <summary>
        /// Sends the setting and returns only whether the prompt came back, like SPDC810SetEhcoOn
        /// below.
        /// </summary>
        public static int SPDC810SetTalkLevelUsual()
        {
            string[] data = new string[] { "" };
            string szCommand = "talk usual\r\n";
            return WriteWithResponse(szCommand, ref data);
        }

        public static int SPDC810SetEhcoOn()
        {
            string[] data = new string[] { "" };
            string szCommand = "ehco on\r\n";
            return WriteWithResponse(szCommand, ref data);
        }


        /// <summary>
        /// Runs seven queries in a fixed order: current, diode temperature, system temperature,
        /// power, then the clip, supply and temperature status words. The first failed exchange
        /// returns its code at once, so later outputs keep the caller's values. errFlag and
        /// deviceStatus are only ever set, never cleared. When several checks fail the last message
        /// wins, e.g. failing clip and temperature leaves "Laser Diode Temperature Error".
        /// </summary>
        public static int SPDC810GetStatus(ref double current, ref double power, ref double tempS, ref double tempD, ref ushort errFlag, ref string deviceStatus)
        {
            int errCode;
            string strVar = "";
            errCode = SPDC810ShowCurrent(ref current);
            if (errCode != 0)
            {
                return errCode;
            }
            errCode = SPDC810ShowTempDiode(ref tempD);
            if (errCode != 0)
            {
                return errCode;
            }
            errCode = SPDC810ShowTempSys(ref tempS);
            if (errCode != 0)
            {
                return errCode;
            }
            errCode = SPDC810ShowPower(ref power);
            if (errCode != 0)
            {
                return errCode;
            }
            // strVar is shared by the three status queries; a reply without a second line leaves
            // the earlier word in place for the next comparison.
            errCode = SPDC810GetStatusClip(ref strVar);
            if (errCode != 0)
            {
                return errCode;
            }
            // Only the exact words "PASS", and "GOOD" for the supply, are accepted; any other
            // text, including extra spaces, sets errFlag to 1.
            if (strVar != "PASS")
            {
                deviceStatus = "Laser Diode Current Error";
                errFlag = 1;
            }
            errCode = SPDC810GetStatusSupply(ref strVar);
            if (errCode != 0)
            {
                return errCode;
            }
            if (strVar != "GOOD")
            {
                deviceStatus = "Supply Voltage Error";
                errFlag = 1;
            }
            errCode = SPDC810GetStatusTemperature(ref strVar);
            if (errCode != 0)
            {
                return errCode;
            }
            if (strVar != "PASS")
            {
                deviceStatus = "Laser Diode Temperature Error";
                errFlag = 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns the raw second reply line. When the reply has no second line, data[1] throws;
        /// the exception is logged, value keeps the caller's text and errCode stays 0. The other
        /// single-line readers in this class follow the same pattern.
        /// </summary>
        public static int SPDC810GetStatusTemperature(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sta temp\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStatusTemperature " + e.Message);
                }
            }
            return errCode;

        }
        public static int SPDC810GetStatusSupply(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sta supp\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStatusSupply " + e.Message);
                }
            }
            return errCode;
        }
        public static int SPDC810GetStatusLaser(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sta la\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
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
            return errCode;
        }
        public static int SPDC810GetStatusChannel(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sta ch 1\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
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
            return errCode;
        }
        public static int SPDC810GetStatusClip(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "sta clip\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetStatusClip " + e.Message);
                }
            }
            return errCode;
        }
        /// <summary>
        /// The uptime query runs only to log the laser time before switching. Its result is
        /// ignored, and "la on" is sent even if that query fails; SPDC810TurnLaserOff does the
        /// same.
        /// </summary>
        public static int SPDC810TurnLaserOn()
        {
            string[] data = new string[] { "" };
            string szCommand = "la on\r\n";
            string tempPowerUP = "";
            string tempLaserUP = "";

            SPDC810ShowTimer(ref tempPowerUP, ref tempLaserUP);
            Log.WriteLog("Laser ON  time: " + tempLaserUP);
            return WriteWithResponse(szCommand, ref data);
        }
        public static int SPDC810TurnLaserOff()
        {
            string[] data = new string[] { "" };
            string szCommand = "la off\r\n";

            string tempPowerUP = "";
            string tempLaserUP = "";
            SPDC810ShowTimer(ref tempPowerUP, ref tempLaserUP);
            Log.WriteLog("Laser OFF time: " + tempLaserUP);

            return WriteWithResponse(szCommand, ref data);
        }

        /// <summary>
        /// The channel number is inserted as given, with no range check, followed by a space before
        /// the line end.
        /// </summary>
        public static int SPDC810EnableChannel(int channel)
        {
            string[] data = new string[] { "" };
            string szCommand = string.Format("en {0} \r\n", channel);
            return WriteWithResponse(szCommand, ref data);
        }

        public static int SPDC810DisableChannel(int channel)
        {
            string[] data = new string[] { "" };
            string szCommand = string.Format("di {0} \r\n", channel);
            return WriteWithResponse(szCommand, ref data);
        }

        /// <summary>
        /// Shares the startup pump power query, so the same product check chooses the command.
        /// </summary>
        public static int SPDC810SavedGetPumpPower(ref string power)
        {
            return SPDC810GetStartupPumpPower(ref power);
        }

        public static int SPDC810SetPumpPower(int channel, double power)
        {
            string[] data = new string[] { "" };
            // power is formatted with a decimal point, whatever the system settings.
            string szCommand = string.Format(CultureInfo.InvariantCulture, "ch {0} pow {1}\r\n", channel, power);
            return WriteWithResponse(szCommand, ref data);
        }

        public static int SPDC810GetError(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "err\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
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
            return errCode;
        }


        public static int SPDC810GetFirmwareVersion(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "ver\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
            {
                try
                {
                    value = data[1];
                }
                catch (IndexOutOfRangeException e)
                {
                    Log.WriteLog("SPDC810GetFirmwareVersion " + e.Message);
                }
            }
            return errCode;
        }

        /// <summary>
        /// SPDC810List changes this port's baud rate and timeouts and leaves it closed. A command
        /// session therefore needs SPDC810Open after any listing.
        /// </summary>
        private static readonly SerialPort comPort = new SerialPort();

        /// <summary>
        /// Reads the reply to an identify query until it ends in the prompt, or in a line end
        /// after a name with "SPDC", or timeout ms pass.
        /// </summary>
        internal static string ReadIdentifyReply(SerialPort port, int timeout)
        {
            string reply = "";
            Stopwatch sw = Stopwatch.StartNew();
            // Besides the prompt and the "SPDC" line ending, a closed port or the timeout also
            // ends the wait. The text gathered so far is returned, possibly empty.
            while (port.IsOpen && !reply.EndsWith("CMD> ") && !(reply.Contains("SPDC") && reply.EndsWith("\n")) && sw.ElapsedMilliseconds < timeout)
            {
                Thread.Sleep(10);
                // Reading only when bytes are waiting avoids calls on an empty buffer; the 10 ms
                // sleep sets the polling rate.
                if (port.BytesToRead > 0)
                {
                    reply += port.ReadExisting();
                }
            }
            return reply;
        }

        /// <summary>
        /// iBEAM-SMART open
        /// </summary>
        /// <param name="port">port number</param>
        /// <param name="nBaud">port paudrate</param>
        /// <returns>1 is ok,-1 is error</returns>
        public static int SPDC810Open(string port,int nBaud)
        {
            string temp = "";

            comPort.PortName = port;
            comPort.BaudRate = nBaud;

            try
            {
                // Opening a port that is already open throws, which lands in this catch and
                // returns -1.
                comPort.Open();
            }
            catch
            {
                Log.WriteLog("ERROR in Opening: " + port);
                return -1;
            }

            if (comPort.IsOpen)
            {
                // SPDC810N and SPDC1550N are sent "idn?" and other products "id". The reply counts
                // as recognised if it contains "iBEAM-SMART" or "SPDC" anywhere.
                if (ThorlabsProduct.ProductName == "SPDC810N" || ThorlabsProduct.ProductName == "SPDC1550N")
                {
                    comPort.WriteLine("idn?\r\n");
                }
                else
                {
                    comPort.WriteLine("id\r\n"); 
                }
            }

            // Waits for the whole reply for up to 5000 ms, as WriteWithResponse does.
            temp = ReadIdentifyReply(comPort, 5000);

            if (temp.Contains("iBEAM-SMART") || temp.Contains("SPDC"))
            {
                // Success here is 1, not the 0 the command methods use.
                return 1;
            }

            // The port is closed on an unrecognised reply so that a later SPDC810Open call can
            // open it again.
            comPort.Close();

            return -1;
        }

        /// <summary>
        /// iBEAM-SMART close
        /// </summary>
        /// <returns>always 1</returns>
        public static int SPDC810Close()
        {
            try
            {
                comPort.Close();
            }
            catch
            {
                Log.WriteLog(string.Format("ERROR in Closing {0} -- UnKnown ERROR,port", 0));
                return 1;
            }

            return 1;
        }

        /// <summary>
        /// Scan the store all device info com port and sn
        /// </summary>
        /// <param name="b">device name and port name</param>
        /// <returns></returns>
        public static int SPDC810List(byte[] b)
        {
            // Baud rate and timeouts are set once for all ports, and ReadTimeout also serves as
            // the 3500 ms wait for each identify reply.
            comPort.BaudRate = 115200;
            comPort.ReadTimeout = 3500;
            comPort.WriteTimeout = 1000;

            string temp = "";
            string[] photonix = new string[] { "-SMART-" };
            string[] spdc = new string[] { "," };

            int idn = 0;
            string[] serialPorts = SerialPort.GetPortNames();
            string resultToSave = "";
            if (serialPorts != null)
            {
                foreach (string serialPort in serialPorts)
                {
                    comPort.PortName = serialPort;
                    try
                    {
                        comPort.Open();
                    }
                    catch
                    {
                        Log.WriteLog("ERROR in Opening Serial PORT -- UnKnown ERROR");
                        // A port that fails to open is closed and skipped, and the next name is
                        // tried.
                        comPort.Close();
                        continue;
                    }

                    if (comPort.IsOpen)
                    {
                        try
                        {
                            // Discarding both buffers keeps stale bytes out of the reply, and DTR
                            // is raised before the query is written.
                            comPort.DiscardOutBuffer();
                            comPort.DiscardInBuffer();
                            comPort.DtrEnable = true;
                            comPort.WriteLine("idn?\r\n");
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("Error occurred on " + comPort.PortName + ": " + ex.Message);
                            comPort.DiscardOutBuffer();
                            comPort.DiscardInBuffer();
                            comPort.Close();
                            continue;
                        }
                    }

                    temp = ReadIdentifyReply(comPort, comPort.ReadTimeout);

                    // The three model checks are independent, so a reply that matches more than
                    // one adds more than one entry and counts more than once.
                    if (temp.Contains("iBEAM-SMART"))
                    {
                        idn += 1;
                        // The last seven characters are cut, the length of "\r\nCMD> ", and the
                        // text after "-SMART-" becomes the serial. For example,
                        // "iBEAM-SMART-X1\r\nCMD> " on COM3 gives "SNX1&SPDC810&Thorlabs&COM3,".
                        string[] tempResult = temp.Remove(temp.Length - 7).Split(photonix, StringSplitOptions.RemoveEmptyEntries);
                        resultToSave += string.Format("SN{0}&SPDC810&Thorlabs&{1},", tempResult[1], serialPort);
                        byte[] bTemp = Encoding.Default.GetBytes(resultToSave);
                        Array.Copy(bTemp, b, bTemp.Length);

                    }

                    if (temp.Contains("SPDC1550N"))
                    {
                        idn += 1;
                        // The serial is the third non-empty comma-separated field of the reply;
                        // for "A,B,C,D" it is "C".
                        string[] tempResult = temp.Split(spdc, StringSplitOptions.RemoveEmptyEntries);
                        resultToSave += string.Format("{0}&SPDC1550N&Thorlabs&{1},", tempResult[2], serialPort);
                        byte[] bTemp = Encoding.Default.GetBytes(resultToSave);
                        Array.Copy(bTemp, b, bTemp.Length);

                    }

                    if (temp.Contains("SPDC810N"))
                    {
                        idn += 1;
                        string[] tempResult = temp.Split(spdc, StringSplitOptions.RemoveEmptyEntries);
                        resultToSave += string.Format("{0}&SPDC810N&Thorlabs&{1},", tempResult[2], serialPort);
                        byte[] bTemp = Encoding.Default.GetBytes(resultToSave);
                        Array.Copy(bTemp, b, bTemp.Length);

                    }
      

                    // Each port is closed after probing, so the method always leaves comPort
                    // closed.
                    comPort.Close();
                }
            }
            return idn;
        }

       
      
  
        /// <summary>
        /// Get the laser limits
        /// </summary>
        /// <param name="warn">lower current limit to issue a warning when it is crossed.</param>
        /// <param name="soft">lower current limit to shut down the laser when it is crossed.</param>
        /// <param name="clip">upper current limit.</param>
        /// <param name="poti">current value the internal potentiometers are set to.</param>
        /// <returns></returns>
        public static int SPDC810GetLimits(ref string warn, ref string soft, ref string clip, ref string poti)
        {
            return SPDC810ShowLimit(ref warn, ref soft, ref clip, ref poti);

        }


        /// <summary>
        /// Get UpTime...
        /// </summary>
        /// <param name="powerUP">timer until power the laser driver</param>
        /// <param name="laserUP">timer until the laser is turned on(only laser on is counted)</param>
        /// <returns></returns>
        public static int SPDC810GetUpTimers(ref string powerUP, ref string laserUP)
        {
            return SPDC810ShowTimer(ref powerUP, ref laserUP);
        }

        /// <summary>
        /// Get laser serial number.
        /// </summary>
        /// <param name="value">laser serial number</param>
        /// <returns>value</returns>
        public static int SPDC810GetSerialNumber(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "serial\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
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
            return errCode;
        }

        /// <summary>
        /// get identify message
        /// </summary>
        /// <param name="value">id info</param>
        /// <returns>value</returns>
        public static int SPDC810GetID(ref string value)
        {
            string[] data = new string[] { "" };
            string szCommand = "id\r\n";
            int errCode = WriteWithResponse(szCommand, ref data);
            if (errCode == 0 && data[0] != "")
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
            return errCode;
        }
    }
}
