// Stand-in for one photon-pair source unit, which is not attached here. It plays a unit of either
// command set on standard input and output (socat links it to a pseudo-terminal as a serial
// device node), answering what the plug-in sends as ../shared/device-protocol.md describes:
//   mono UnitSimulator.exe <SPDC810|SPDC810N|SPDC1550N> <serial> [--fault clip|supp|temp]
// --fault makes that status word of the SPDC810 set report a fault.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace UnitSimulator
{
    /// <summary>
    /// The state of one unit and its replies to commands.
    /// </summary>
    public class Unit
    {
        private const string Marker = "iBEAM-SMART";
        private const string FirmwareVersion = "1.2.3";

        private readonly string _product;
        private readonly string _serial;
        private readonly string _fault;
        private readonly bool _nSet;
        private readonly Stopwatch _powerUp = Stopwatch.StartNew();
        private readonly Stopwatch _laserUp = new Stopwatch();
        private readonly bool[] _channelEnabled = new bool[3];
        private readonly double[] _pumpPower = { 0, 10, 0 };
        private double _crystalTempSet = 35;
        private bool _displayOn = true;

        public Unit(string product, string serial, string fault)
        {
            _product = product;
            _serial = serial;
            _fault = fault;
            _nSet = product == "SPDC810N" || product == "SPDC1550N";
        }

        /// <summary>
        /// The whole reply to one command, received up to its CR.
        /// </summary>
        public string Reply(string command)
        {
            var words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (_nSet)
            {
                return words.Length == 0 ? "" : NReply(command, words) + "\r\n";
            }
            var reply = new StringBuilder(command + "\r\n");
            foreach (var line in Spdc810Lines(words))
            {
                reply.Append(line + "\r\n");
            }
            return reply.Append("CMD> ").ToString();
        }

        private double Current
        {
            get { return _laserUp.IsRunning ? 10 * _pumpPower[1] : 0; }
        }

        private double OutputPower
        {
            get { return _laserUp.IsRunning ? _pumpPower[1] : 0; }
        }

        private string[] Spdc810Lines(string[] words)
        {
            switch (string.Join(" ", words))
            {
                case "id":
                case "idn?":
                    return new[] { Marker + "-" + _serial };
                case "sh cur":
                    return new[] { "LDC  = " + Number(Current) + " mA" };
                case "sh temp":
                    return new[] { "TEMP = " + Number(25) + "  C" };
                case "sh temp sys":
                    return new[] { "TEMP = " + Number(_crystalTempSet) + " C" };
                case "sh pow":
                    return new[] { "PIC  = " + Number(OutputPower * 1000) + " uW" };
                case "sta clip":
                    return new[] { _fault == "clip" ? "FAIL" : "PASS" };
                case "sta supp":
                    return new[] { _fault == "supp" ? "FAIL" : "GOOD" };
                case "sta temp":
                    return new[] { _fault == "temp" ? "FAIL" : "PASS" };
                case "sta la":
                    return new[] { OnOff(_laserUp.IsRunning) };
                case "sta ch 1":
                    return new[] { OnOff(_channelEnabled[1]) };
                case "sh limit":
                    return new[] { "WARN:20", "SOFT:10", "CLIP:200", "POTI:150" };
                case "sh tim":
                    return new[] { "PowerUP: " + Seconds(_powerUp), "LaserUP: " + Seconds(_laserUp) };
                case "sh level power":
                    return new[] { "CH1, PWR:" + Number(_pumpPower[1]) + " mW" };
                case "serial":
                    return new[] { _serial };
                case "ver":
                    return new[] { FirmwareVersion };
                case "err":
                    return new[] { "NO ERROR" };
                case "la on":
                    _laserUp.Start();
                    break;
                case "la off":
                    _laserUp.Stop();
                    break;
            }
            int channel;
            if (words.Length >= 2 && int.TryParse(words[1], out channel) && channel > 0 && channel < _pumpPower.Length)
            {
                if (words[0] == "en" || words[0] == "di")
                {
                    _channelEnabled[channel] = words[0] == "en";
                }
                else if (words.Length == 4 && words[0] == "ch" && words[2] == "pow")
                {
                    _pumpPower[channel] = ParseNumber(words[3], _pumpPower[channel]);
                }
            }
            return new string[0];
        }

        private string NReply(string command, string[] words)
        {
            switch (words[0])
            {
                case "idn?":
                    return "idn? Thorlabs," + _product + "," + _serial + ",1.0," + FirmwareVersion;
                case "ld0curr":
                    return "ld0curr " + Number(Current / 1000);
                case "tec0temp":
                    return "tec0temp " + Number(25);
                case "tec1temp":
                    return "tec1temp " + Number(_crystalTempSet);
                case "gloc":
                    return "gloc " + Number(_pumpPower[1]);
                case "gcot":
                    return "gcot " + Number(_crystalTempSet);
                case "stat":
                    return "stat OK";
                case "ds":
                    return "ds " + OnOff(_displayOn);
                case "ldstat":
                    return "ldstat " + (_laserUp.IsRunning ? "Enabled" : "Disabled");
                case "ontime":
                    return "ontime " + Seconds(_laserUp);
                case "sloc":
                    _pumpPower[1] = ParseNumber(words.Length > 1 ? words[1] : "", _pumpPower[1]);
                    break;
                case "scot":
                    _crystalTempSet = ParseNumber(words.Length > 1 ? words[1] : "", _crystalTempSet);
                    break;
                case "le":
                    _laserUp.Start();
                    break;
                case "ld":
                    _laserUp.Stop();
                    break;
                case "de":
                case "dd":
                    _displayOn = words[0] == "de";
                    break;
            }
            return command.Trim();
        }

        private static string Number(double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static double ParseNumber(string text, double unchanged)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : unchanged;
        }

        private static string OnOff(bool on)
        {
            return on ? "ON" : "OFF";
        }

        private static string Seconds(Stopwatch timer)
        {
            return (long)timer.Elapsed.TotalSeconds + "s";
        }

        public static int Main(string[] args)
        {
            var unit = new Unit(args[0], args[1], args.Length > 3 && args[2] == "--fault" ? args[3] : null);
            // The unit must answer its first command within 10 ms, so every reply path is
            // compiled before it reports ready.
            var warmUp = new Unit(args[0], args[1], null);
            foreach (var command in new[] { "", "idn?", "sh cur", "sh tim", "ch 1 pow 1", "en 1 ", "sloc 1", "ontime", "ldstat" })
            {
                Encoding.ASCII.GetBytes(warmUp.Reply(command));
            }
            var input = Console.OpenStandardInput();
            var output = Console.OpenStandardOutput();
            Console.Error.WriteLine("ready");

            var received = new StringBuilder();
            int character;
            while ((character = input.ReadByte()) >= 0)
            {
                if (character == '\r')
                {
                    var reply = Encoding.ASCII.GetBytes(unit.Reply(received.ToString()));
                    output.Write(reply, 0, reply.Length);
                    output.Flush();
                    received.Clear();
                }
                else if (character != '\n')
                {
                    received.Append((char)character);
                }
            }
            return 0;
        }
    }
}
