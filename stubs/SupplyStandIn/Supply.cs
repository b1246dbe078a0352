// Stand-in for a DralaFen DC power supply (a device, not rebuilt): a plain SCPI instrument with a resistive load on
// its output, served over TCP on 127.0.0.1 or over a serial line. Every reply is computed from its state.
//   dotnet run --project stubs/SupplyStandIn -- [--port N | --serial PATH] [--model "Bench 30-20 XR"] [--load 10]
//                                               [--hardware N] [--temperature N]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SupplyStandIn
{
    public sealed class Supply : IDisposable
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly string[] Switches = { "OUTP", "OUTP:AUTO", "RSEN" };
        private static readonly Dictionary<string, string[]> Choices = new Dictionary<string, string[]>
        {
            ["SYST:MOD"] = new[] { "REMOTE", "LOCAL" },
            ["SYST:MOD:AOUT"] = new[] { "DISABLED", "ENABLED" },
        };
        private static readonly int[] ScalingLevels = { 3, 5, 10 };
        private static readonly string[] StatusEnables = { "STAT:OPER:ENAB", "STAT:QUES:ENAB", "STAT:QUES:HARD:ENAB", "STAT:QUES:TEMP:ENAB" };

        private readonly object gate = new object();
        private readonly List<IDisposable> connections = new List<IDisposable>();
        private readonly string model;
        private readonly double load;
        private readonly int hardwareCondition;
        private readonly int temperatureCondition;
        private readonly Dictionary<string, double> maximum = new Dictionary<string, double>();
        private readonly Dictionary<string, double> settings = new Dictionary<string, double>();
        private readonly Dictionary<string, string> choices = new Dictionary<string, string>();
        private readonly Dictionary<string, int> scaling = new Dictionary<string, int>();
        private readonly Queue<string> errors = new Queue<string>();
        private double[] voltageCalibration = { 0, 0, 1, 1 };
        private double[] currentCalibration = { 0, 0, 1, 1 };
        private int trips, esr, operationEvent, questionableEvent, hardwareEvent, temperatureEvent;
        private double calculationCurrent;
        private string calculation = "DORMANT";
        private string selfTestResult = string.Empty;
        private TcpListener listener;

        public Supply(string model = "Bench 30-20 XR", double load = 10, int hardwareCondition = 0, int temperatureCondition = 0)
        {
            this.model = model;
            this.load = load;
            this.hardwareCondition = hardwareCondition;
            this.temperatureCondition = temperatureCondition;
            Match ratings = Regex.Match(model, @"^\s*(\w+)\s+([\d.]+)\s*-\s*([\d.]+)");
            double volts = ratings.Success ? double.Parse(ratings.Groups[2].Value, Invariant) : 0;
            double amps = ratings.Success ? double.Parse(ratings.Groups[3].Value, Invariant) : 0;
            double watts = ratings.Groups[1].Value.Equals("Bench", StringComparison.OrdinalIgnoreCase) ? 600 : 1500;
            foreach (string level in new[] { "VOLT", "VOLT:PROT" }) this.maximum[level] = volts;
            foreach (string level in new[] { "CURR", "CURR:PROT" }) this.maximum[level] = amps;
            foreach (string level in new[] { "POW", "POW:PROT" }) this.maximum[level] = watts;
            foreach (string register in new[] { "*ESE", "*SRE" }) this.maximum[register] = 255;
            foreach (string register in StatusEnables) this.maximum[register] = 32767;
            foreach (string flag in Switches) this.maximum[flag] = 1;
            this.maximum["RSEN:RES"] = 1e7;
            this.Reset();
        }

        public static void Main(string[] args)
        {
            Func<string, string, string> option = (name, fallback) =>
                Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
            var supply = new Supply(option("--model", "Bench 30-20 XR"), double.Parse(option("--load", "10"), Invariant),
                int.Parse(option("--hardware", "0"), Invariant), int.Parse(option("--temperature", "0"), Invariant));
            string serial = option("--serial", null);
            if (serial != null)
            {
                supply.ServeSerial(serial);
                Console.WriteLine("Serving {0} on {1}", supply.model, serial);
            }
            else
            {
                int port = supply.ListenTcp(int.Parse(option("--port", "0"), Invariant));
                Console.WriteLine("Serving {0} on TCPIP0::127.0.0.1::{1}::SOCKET", supply.model, port);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary> Listens on 127.0.0.1; port 0 takes any free port. Returns the port. </summary>
        public int ListenTcp(int port)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            Start(() =>
            {
                while (true)
                {
                    TcpClient client = this.listener.AcceptTcpClient();
                    this.Track(client);
                    Start(() => this.Serve(client.GetStream()));
                }
            });
            return ((IPEndPoint)this.listener.LocalEndpoint).Port;
        }

        /// <summary> Serves a serial device at the line settings the driver uses: 57600 baud, 8N1. </summary>
        public void ServeSerial(string path)
        {
            var port = new SerialPort(path, 57600, Parity.None, 8, StopBits.One);
            port.Open();
            this.Track(port);
            Start(() => this.Serve(port.BaseStream));
        }

        public void Dispose()
        {
            this.listener?.Stop();
            lock (this.connections)
            {
                this.connections.ForEach(c => c.Dispose());
            }
        }

        private void Track(IDisposable connection)
        {
            lock (this.connections)
            {
                this.connections.Add(connection);
            }
        }

        private static void Start(Action serve)
        {
            new Thread(() =>
            {
                try
                {
                    serve();
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // The connection or the listener was closed.
                }
            }) { IsBackground = true }.Start();
        }

        private void Serve(Stream stream)
        {
            var reader = new StreamReader(stream, Encoding.ASCII);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string reply;
                lock (this.gate)
                {
                    reply = this.Handle(line);
                }
                if (reply != null)
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(reply + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
        }

        private string Handle(string line)
        {
            this.Update();
            string[] parts = line.Trim().Split(' ', 2);
            try
            {
                return this.Execute(parts[0].ToUpperInvariant(), parts.Length > 1 ? parts[1].Trim() : string.Empty);
            }
            catch (ScpiException e)
            {
                // Command errors (-1xx) set the command error bit of *ESR?, execution errors (-2xx) the execution error bit.
                this.esr |= e.Code <= -200 ? 0x10 : 0x20;
                this.errors.Enqueue(string.Format(Invariant, "{0},\"{1}\"", e.Code, e.Message));
                return null;
            }
        }

        private string Execute(string header, string argument)
        {
            string setting = header.TrimEnd('?');
            bool query = header.EndsWith("?");
            if (this.settings.ContainsKey(setting))
            {
                if (query)
                {
                    return this.settings[setting].ToString("G15", Invariant);
                }
                this.settings[setting] = this.ParseLevel(setting, argument);
                if (setting == "OUTP" && this.settings[setting] == 1)
                {
                    this.trips = 0;
                }
                return null;
            }
            if (this.choices.ContainsKey(setting))
            {
                if (query)
                {
                    return this.choices[setting];
                }
                this.choices[setting] = Choices[setting].Contains(argument.ToUpperInvariant()) ? argument.ToUpperInvariant() : throw OutOfRange();
                return null;
            }
            switch (header)
            {
                case "*IDN?": return string.Format("DralaFen,{0},SN0001,1.0", this.model);
                case "*RST": this.Reset(); return null;
                case "*TST?": this.selfTestResult = "Selftest passed"; return "0";
                case "TEST:SELF:QUER?": return this.selfTestResult;
                case "TEST:SELF:CLE": this.selfTestResult = string.Empty; return null;
                case "*OPC": this.esr |= 0x01; return null;
                case "*ESR?": return Take(ref this.esr);
                case "*STB?": return this.StatusByte().ToString(Invariant);
                case "*CLS":
                    this.esr = this.operationEvent = this.questionableEvent = this.hardwareEvent = this.temperatureEvent = 0;
                    this.errors.Clear();
                    return null;
                case "STAT:PRES":
                    foreach (string register in StatusEnables) this.settings[register] = 0;
                    return null;
                case "STAT:OPER:COND?": return this.OperationCondition().ToString(Invariant);
                case "STAT:OPER?": return Take(ref this.operationEvent);
                case "STAT:QUES:COND?": return this.QuestionableCondition().ToString(Invariant);
                case "STAT:QUES?": return Take(ref this.questionableEvent);
                case "STAT:QUES:HARD:COND?": return this.hardwareCondition.ToString(Invariant);
                case "STAT:QUES:HARD?": return Take(ref this.hardwareEvent);
                case "STAT:QUES:TEMP:COND?": return this.temperatureCondition.ToString(Invariant);
                case "STAT:QUES:TEMP?": return Take(ref this.temperatureEvent);
                case "MEAS:VOLT?": return this.Reading().volts.ToString("G15", Invariant);
                case "MEAS:CURR?": return this.Reading().amps.ToString("G15", Invariant);
                case "CAL:CALC:VOLT:PAR": this.voltageCalibration = ParseCalibration(argument); return null;
                case "CAL:CALC:CURR:PAR": this.currentCalibration = ParseCalibration(argument); return null;
                case "SYST:MOD:ASC":
                    string[] kindLevel = argument.ToUpperInvariant().Split(',', StringSplitOptions.TrimEntries);
                    int level;
                    if (kindLevel.Length != 2 || !this.scaling.ContainsKey(kindLevel[0]) || !int.TryParse(kindLevel[1], out level) || !ScalingLevels.Contains(level))
                    {
                        throw OutOfRange();
                    }
                    this.scaling[kindLevel[0]] = level;
                    return null;
                case "SYST:MOD:ASC?": return string.Format(Invariant, "{0},{1}", this.scaling["CURR"], this.scaling["VOLT"]);
                case "RSEN:RES:CALC":
                    double current = this.ParseNumber(argument);
                    this.calculationCurrent = current > 0 && current <= this.maximum["CURR"] ? current : throw OutOfRange();
                    this.calculation = "PENDING";
                    return null;
                case "RSEN:RES:CALC?":
                    if (this.calculation == "CALCULATING")
                    {
                        this.settings["RSEN:RES"] = Correct(this.calculationCurrent * this.load, this.voltageCalibration) / this.calculationCurrent;
                        this.calculation = "COMPLETE";
                    }
                    this.calculation = this.calculation == "PENDING" ? "CALCULATING" : this.calculation;
                    return this.calculation;
                case "SYST:ERR?": return this.errors.Count > 0 ? this.errors.Dequeue() : "0,\"No error\"";
                case "SYST:ERR:COUN?": return this.errors.Count.ToString(Invariant);
                case "SYST:ERR:COND?": return this.ErrorCondition().ToString(Invariant);
                case "SYST:ERR:CLE": this.errors.Clear(); return null;
                case "SYST:CAP?": return "(DCPSUPPLY WITH MEASURE)";
                case "SYST:VERS?": return "1999.0";
                case "SYST:CONF:SAVE": return null;
                default: throw new ScpiException(-113, "Undefined header");
            }
        }

        private void Reset()
        {
            foreach (string setting in this.maximum.Keys)
            {
                this.settings[setting] = setting.EndsWith(":PROT") || setting == "POW" ? this.maximum[setting] : 0;
            }
            foreach (string setting in Choices.Keys)
            {
                this.choices[setting] = Choices[setting][0];
            }
            this.scaling["VOLT"] = this.scaling["CURR"] = ScalingLevels[0];
            this.voltageCalibration = new double[] { 0, 0, 1, 1 };
            this.currentCalibration = new double[] { 0, 0, 1, 1 };
            this.trips = 0;
            this.calculation = "DORMANT";
        }

        /// <summary> Trips the protection on a reading past its level, then latches condition bits into the events. </summary>
        private void Update()
        {
            (double volts, double amps, bool constantCurrent) reading = this.Reading();
            int trip = reading.volts > this.settings["VOLT:PROT"] ? 0x1
                : reading.amps > this.settings["CURR:PROT"] ? 0x2
                : reading.volts * reading.amps > this.settings["POW:PROT"] ? 0x8 : 0;
            if (trip != 0)
            {
                this.trips |= trip;
                this.settings["OUTP"] = 0;
            }
            this.operationEvent |= this.OperationCondition();
            this.questionableEvent |= this.QuestionableCondition();
            this.hardwareEvent |= this.hardwareCondition;
            this.temperatureEvent |= this.temperatureCondition;
        }

        /// <summary> Constant voltage into the load until the current level limits it, then constant current. </summary>
        private (double volts, double amps, bool constantCurrent) Reading()
        {
            if (this.settings["OUTP"] == 0)
            {
                return (0, 0, false);
            }
            double volts = this.settings["VOLT"];
            double amps = volts / this.load;
            bool constantCurrent = amps > this.settings["CURR"];
            if (constantCurrent)
            {
                amps = this.settings["CURR"];
                volts = amps * this.load;
            }
            return (Correct(volts, this.voltageCalibration), Correct(amps, this.currentCalibration), constantCurrent);
        }

        private int OperationCondition() =>
            this.settings["OUTP"] == 0 ? 0 : 0x100 | (this.Reading().constantCurrent ? 0x400 : 0x200);

        private int QuestionableCondition() =>
            this.trips | (this.hardwareCondition != 0 ? 0x200 : 0) | (this.temperatureCondition != 0 ? 0x10 : 0);

        private int StatusByte()
        {
            int status = (this.errors.Count > 0 ? 0x04 : 0)
                | ((this.questionableEvent & (int)this.settings["STAT:QUES:ENAB"]) != 0 ? 0x08 : 0)
                | ((this.esr & (int)this.settings["*ESE"]) != 0 ? 0x20 : 0)
                | ((this.operationEvent & (int)this.settings["STAT:OPER:ENAB"]) != 0 ? 0x80 : 0);
            return (status & (int)this.settings["*SRE"]) != 0 ? status | 0x40 : status;
        }

        /// <summary> One bit a SCPI error class in the queue: command 1, execution 2, device-specific 4, query 8. </summary>
        private int ErrorCondition() =>
            this.errors.Select(e => int.Parse(e.Split(',')[0], Invariant)).Aggregate(0, (bits, code) => bits | (1 << (-code / 100 - 1)));

        private static string Take(ref int register)
        {
            string value = register.ToString(Invariant);
            register = 0;
            return value;
        }

        /// <summary> The line through the two set/measured pairs maps a reading onto its corrected value. </summary>
        private static double Correct(double value, double[] pairs) =>
            pairs[1] + (value - pairs[0]) * (pairs[3] - pairs[1]) / (pairs[2] - pairs[0]);

        private double[] ParseCalibration(string argument)
        {
            double[] pairs = argument.Split(',').Select(this.ParseNumber).ToArray();
            return pairs.Length == 4 && pairs[0] != pairs[2] ? pairs : throw OutOfRange();
        }

        private double ParseLevel(string setting, string argument)
        {
            double value;
            switch (argument.ToUpperInvariant())
            {
                case "MIN": return 0;
                case "MAX": return this.maximum[setting];
                case "ON" when Switches.Contains(setting): return 1;
                case "OFF" when Switches.Contains(setting): return 0;
                default: value = this.ParseNumber(argument); break;
            }
            bool valid = Switches.Contains(setting) ? value == 0 || value == 1 : value >= 0 && value <= this.maximum[setting];
            return valid ? value : throw OutOfRange();
        }

        private double ParseNumber(string text)
        {
            double value;
            return double.TryParse(text, NumberStyles.Float, Invariant, out value) ? value : throw new ScpiException(-104, "Data type error");
        }

        private static ScpiException OutOfRange() => new ScpiException(-222, "Data out of range");

        private sealed class ScpiException : Exception
        {
            public ScpiException(int code, string message) : base(message)
            {
                this.Code = code;
            }

            public int Code { get; }
        }
    }
}
