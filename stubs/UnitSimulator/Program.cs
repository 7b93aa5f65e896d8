// Stand-in for one photon-pair source unit, which is not attached here. It plays a unit of either
// command set on standard input and output (socat links it to a pseudo-terminal as a serial
// device node), answering what the plug-in sends as ../shared/device-protocol.md describes:
//   mono UnitSimulator.exe <SPDC810|SPDC810N|SPDC1550N> <serial> [--fault <word>]... [--slow <ms>]
// --fault clip|supp|temp makes that status word of the SPDC810 set report a fault, and --fault level
// leaves out its saved power level; in the SPDC810N set, the command named is answered with no
// value. --slow makes the unit write each reply's lines ms late, and the SPDC810 set's prompt ms
// after them; an empty line is answered at once.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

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
        private readonly string[] _faults;
        private readonly bool _nSet;
        private readonly Stopwatch _powerUp = Stopwatch.StartNew();
        private readonly Stopwatch _laserUp = new Stopwatch();
        private readonly bool[] _channelEnabled = new bool[3];
        private readonly double[] _pumpPower = { 0, 10, 0 };
        private double _crystalTempSet = 35;
        private bool _displayOn = true;

        public Unit(string product, string serial, string[] faults)
        {
            _product = product;
            _serial = serial;
            _faults = faults;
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
                    return new[] { Fault("clip") ? "FAIL" : "PASS" };
                case "sta supp":
                    return new[] { Fault("supp") ? "FAIL" : "GOOD" };
                case "sta temp":
                    return new[] { Fault("temp") ? "FAIL" : "PASS" };
                case "sta la":
                    return new[] { OnOff(_laserUp.IsRunning) };
                case "sta ch 1":
                    return new[] { OnOff(_channelEnabled[1]) };
                case "sh limit":
                    return new[] { "WARN:20", "SOFT:10", "CLIP:200", "POTI:150" };
                case "sh tim":
                    return new[] { "PowerUP: " + Seconds(_powerUp), "LaserUP: " + Seconds(_laserUp) };
                case "sh level power":
                    return Fault("level") ? new string[0] : new[] { "CH1, PWR:" + Number(_pumpPower[1]) + " mW" };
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
            if (Fault(words[0]))
            {
                return words[0];
            }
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

        private bool Fault(string word)
        {
            return Array.IndexOf(_faults, word) >= 0;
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

        /// <summary>
        /// Writes a reply's lines, then the SPDC810 set's prompt if it has one, each slow ms late.
        /// </summary>
        private static void Write(Stream output, string reply, int slow)
        {
            int prompt = reply.EndsWith("CMD> ") ? reply.Length - 5 : reply.Length;
            foreach (var piece in new[] { reply.Substring(0, prompt), reply.Substring(prompt) })
            {
                if (piece.Length > 0)
                {
                    Thread.Sleep(slow);
                    var bytes = Encoding.ASCII.GetBytes(piece);
                    output.Write(bytes, 0, bytes.Length);
                    output.Flush();
                }
            }
        }

        public static int Main(string[] args)
        {
            int slowAt = Array.IndexOf(args, "--slow");
            int slow = slowAt > 0 ? int.Parse(args[slowAt + 1]) : 0;
            var unit = new Unit(args[0], args[1], args.Where((arg, i) => i > 0 && args[i - 1] == "--fault").ToArray());
            // The unit answers its first command as quickly as the later ones, so every reply path
            // is compiled before it reports ready.
            var warmUp = new Unit(args[0], args[1], new string[0]);
            foreach (var command in new[] { "", "idn?", "sh cur", "sh tim", "ch 1 pow 1", "en 1 ", "sloc 1", "ontime", "ldstat" })
            {
                Write(Stream.Null, warmUp.Reply(command), 0);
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
                    Write(output, unit.Reply(received.ToString()), received.Length > 0 ? slow : 0);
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
