// Stand-in for VISA.NET (Ivi.Visa): message-based sessions over a TCP socket (TCPIP::host::port::SOCKET) and a
// serial line (ASRL<device path>::INSTR), with the formatted I/O directives the driver uses and no others.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MindWorks.Nimbus;

namespace Ivi.Visa
{
    public interface IMessageBasedSession : IDisposable
    {
        IMessageBasedFormattedIO FormattedIO { get; }
        IMessageBasedRawIO RawIO { get; }
        int TimeoutMilliseconds { get; set; }
    }

    public interface ITcpipSocketSession : IMessageBasedSession
    {
        byte TerminationCharacter { get; set; }
        bool TerminationCharacterEnabled { get; set; }
    }

    public interface ISerialSession : IMessageBasedSession
    {
        int BaudRate { get; set; }
        short DataBits { get; set; }
        SerialParity Parity { get; set; }
        SerialStopBitsMode StopBits { get; set; }
        SerialFlowControlModes FlowControl { get; set; }
        byte TerminationCharacter { get; set; }
        bool TerminationCharacterEnabled { get; set; }
        SerialTerminationMethod ReadTermination { get; set; }
        SerialTerminationMethod WriteTermination { get; set; }
    }

    // Values match System.IO.Ports' Parity, StopBits and Handshake, so each casts straight onto the port.
    public enum SerialParity { None = 0 }

    public enum SerialStopBitsMode { One = 1 }

    public enum SerialFlowControlModes { None = 0 }

    public enum SerialTerminationMethod { None, TerminationCharacter }

    public interface IMessageBasedRawIO
    {
        byte[] Read();
        string ReadString();
        void Write(byte[] buffer);
        void Write(string buffer);
    }

    public interface IMessageBasedFormattedIO
    {
        void PrintfAndFlush(string format, params object[] args);
        void Scanf<T>(string format, out T result);
        long ReadLineInt64();
    }

    /// <summary>
    /// Only TCPIP SOCKET and ASRL INSTR names are recognized, anything else throws
    /// ArgumentException, and no access mode is taken. VISA.NET's GlobalResourceManager also opens
    /// other resource kinds, such as GPIB and USB.
    /// </summary>
    public static class GlobalResourceManager
    {
        /// <summary> Opens TCPIP[board]::host::port::SOCKET or ASRL&lt;device path&gt;::INSTR. </summary>
        public static IMessageBasedSession Open(string resourceName, int timeoutMilliseconds)
        {
            Match tcpip = Regex.Match(resourceName, @"^TCPIP\d*::([^:]+)::(\d+)::SOCKET$", RegexOptions.IgnoreCase);
            Match serial = Regex.Match(resourceName, @"^ASRL(.+)::INSTR$", RegexOptions.IgnoreCase);
            MessageBasedSession session;
            if (tcpip.Success)
            {
                session = new TcpipSocketSession(tcpip.Groups[1].Value, int.Parse(tcpip.Groups[2].Value, CultureInfo.InvariantCulture));
            }
            else if (serial.Success)
            {
                session = new SerialSession(serial.Groups[1].Value);
            }
            else
            {
                throw new ArgumentException(string.Format("Unsupported VISA resource: {0}", resourceName));
            }
            session.TimeoutMilliseconds = timeoutMilliseconds;
            return session;
        }
    }

    internal abstract class MessageBasedSession : IMessageBasedSession, IMessageBasedRawIO, IMessageBasedFormattedIO
    {
        private static readonly Regex PrintDirective = new Regex(@"%(d|s|0\.15g)");
        private static readonly Regex ScanDirective = new Regex(@"%\*t|%(\*?)\[\^(.)\]|%d|%f|.", RegexOptions.Singleline);
        private static readonly Regex Integer = new Regex(@"\G\s*[+-]?\d+");
        private static readonly Regex Real = new Regex(@"\G\s*[+-]?(\d+\.?\d*|\.\d+)([eE][+-]?\d+)?");
        private readonly List<byte> pending = new List<byte>();
        private readonly byte[] chunk = new byte[4096];

        public IMessageBasedFormattedIO FormattedIO => this;
        public IMessageBasedRawIO RawIO => this;
        public abstract int TimeoutMilliseconds { get; set; }
        public byte TerminationCharacter { get; set; } = 10;
        public bool TerminationCharacterEnabled { get; set; }
        protected abstract Stream Stream { get; }
        protected virtual bool ReadEndsAtTerminationCharacter => this.TerminationCharacterEnabled;
        protected virtual bool WriteAddsTerminationCharacter => false;

        public abstract void Dispose();

        /// <summary> One message: through the termination character when reads end there, else what has arrived. </summary>
        public byte[] Read()
        {
            while (true)
            {
                int end = this.ReadEndsAtTerminationCharacter ? this.pending.IndexOf(this.TerminationCharacter) + 1 : this.pending.Count;
                if (end > 0)
                {
                    byte[] message = this.pending.GetRange(0, end).ToArray();
                    this.pending.RemoveRange(0, end);
                    return message;
                }
                int count;
                try
                {
                    count = this.Stream.Read(this.chunk, 0, this.chunk.Length);
                }
                catch (IOException e) when (e.InnerException is SocketException { SocketErrorCode: SocketError.TimedOut })
                {
                    // A TCP timeout becomes System.TimeoutException here, not the
                    // IOTimeoutException that VISA.NET raises.
                    throw new TimeoutException("VISA read timed out", e);
                }
                if (count == 0)
                {
                    throw new IOException("The instrument closed the connection");
                }
                this.pending.AddRange(this.chunk.Take(count));
            }
        }

        public string ReadString() => Encoding.ASCII.GetString(this.Read());

        public void Write(byte[] buffer)
        {
            this.Stream.Write(buffer, 0, buffer.Length);
            if (this.WriteAddsTerminationCharacter)
            {
                this.Stream.WriteByte(this.TerminationCharacter);
            }
            this.Stream.Flush();
        }

        public void Write(string buffer) => this.Write(Encoding.ASCII.GetBytes(buffer));

        /// <summary>
        /// Only %d, %s and %0.15g are expanded; bools print as 1 or 0 and enums as their Nimbus
        /// Command text. VISA.NET's printf has the full directive set and knows nothing of that
        /// attribute.
        /// </summary>
        public void PrintfAndFlush(string format, params object[] args)
        {
            int next = 0;
            this.Write(PrintDirective.Replace(format, m => FormatArgument(args[next++], m.Groups[1].Value)));
        }

        /// <summary>
        /// Each call consumes exactly one reply line and knows only %*t, %[^c], %*[^c], %d, %f and
        /// literal characters, keeping the last unsuppressed field as the result. VISA.NET's scanf
        /// reads a buffered stream with its full directive set.
        /// </summary>
        public void Scanf<T>(string format, out T result)
        {
            string reply = this.ReadLine();
            string field = null;
            int position = 0;
            foreach (Match directive in ScanDirective.Matches(format))
            {
                string text = directive.Value;
                if (text == "%*t")
                {
                    position = reply.Length;
                }
                else if (directive.Groups[2].Success)
                {
                    int end = reply.IndexOf(directive.Groups[2].Value[0], position);
                    end = end < 0 ? reply.Length : end;
                    if (directive.Groups[1].Value.Length == 0)
                    {
                        field = reply.Substring(position, end - position);
                    }
                    position = end;
                }
                else if (text == "%d" || text == "%f")
                {
                    Match number = (text == "%d" ? Integer : Real).Match(reply, position);
                    if (!number.Success)
                    {
                        throw new FormatException(string.Format("No number at {0} in reply '{1}'", position, reply));
                    }
                    field = number.Value;
                    position += number.Length;
                }
                else if (position < reply.Length && reply[position] == text[0])
                {
                    position++;
                }
                else
                {
                    throw new FormatException(string.Format("Reply '{0}' does not match '{1}'", reply, format));
                }
            }
            result = (T)ParseField(field ?? string.Empty, typeof(T));
        }

        public long ReadLineInt64() => long.Parse(this.ReadLine().Trim(), CultureInfo.InvariantCulture);

        private string ReadLine() => this.ReadString().TrimEnd('\n', '\r');

        private static string FormatArgument(object value, string directive)
        {
            switch (value)
            {
                case bool flag:
                    return flag ? "1" : "0";
                case Enum member:
                    return CommandText(member.GetType().GetField(member.ToString()));
                case double number when directive == "0.15g":
                    return number.ToString("G15", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static string CommandText(FieldInfo member) => member.GetCustomAttribute<CommandAttribute>()?.Command ?? member.Name;

        /// <summary>
        /// Enum replies are matched against the Nimbus Command text, which VISA.NET's scanf does
        /// not know.
        /// </summary>
        private static object ParseField(string field, Type type)
        {
            if (type == typeof(string))
            {
                return field;
            }
            if (type.IsEnum)
            {
                FieldInfo member = type.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => CommandText(f) == field.Trim());
                if (member == null)
                {
                    throw new FormatException(string.Format("'{0}' is no {1} value", field, type.Name));
                }
                return member.GetValue(null);
            }
            if (type == typeof(bool))
            {
                switch (field.Trim().ToUpperInvariant())
                {
                    case "1":
                    case "ON":
                        return true;
                    case "0":
                    case "OFF":
                        return false;
                }
                throw new FormatException(string.Format("'{0}' is no boolean value", field));
            }
            return Convert.ChangeType(field.Trim(), type, CultureInfo.InvariantCulture);
        }
    }

    internal sealed class TcpipSocketSession : MessageBasedSession, ITcpipSocketSession
    {
        private readonly TcpClient client;

        public TcpipSocketSession(string host, int port)
        {
            this.client = new TcpClient(host, port) { NoDelay = true };
        }

        public override int TimeoutMilliseconds
        {
            get => this.client.ReceiveTimeout;
            set => this.client.ReceiveTimeout = this.client.SendTimeout = value;
        }

        protected override Stream Stream => this.client.GetStream();

        public override void Dispose() => this.client.Dispose();
    }

    internal sealed class SerialSession : MessageBasedSession, ISerialSession
    {
        private readonly SerialPort port;

        public SerialSession(string portName)
        {
            this.port = new SerialPort(portName);
            this.port.Open();
        }

        public override int TimeoutMilliseconds
        {
            get => this.port.ReadTimeout;
            set => this.port.ReadTimeout = this.port.WriteTimeout = value;
        }

        public int BaudRate { get => this.port.BaudRate; set => this.port.BaudRate = value; }
        public short DataBits { get => (short)this.port.DataBits; set => this.port.DataBits = value; }
        public SerialParity Parity { get => (SerialParity)this.port.Parity; set => this.port.Parity = (Parity)value; }
        public SerialStopBitsMode StopBits { get => (SerialStopBitsMode)this.port.StopBits; set => this.port.StopBits = (StopBits)value; }
        public SerialFlowControlModes FlowControl { get => (SerialFlowControlModes)this.port.Handshake; set => this.port.Handshake = (Handshake)value; }
        /// <summary>
        /// Both start as None here, so a serial read ends at the termination character only when
        /// TerminationCharacterEnabled is set. In VISA, a serial read ends at the termination
        /// character by default.
        /// </summary>
        public SerialTerminationMethod ReadTermination { get; set; }
        public SerialTerminationMethod WriteTermination { get; set; }

        protected override Stream Stream => this.port.BaseStream;
        protected override bool ReadEndsAtTerminationCharacter => base.ReadEndsAtTerminationCharacter || this.ReadTermination == SerialTerminationMethod.TerminationCharacter;
        protected override bool WriteAddsTerminationCharacter => this.WriteTermination == SerialTerminationMethod.TerminationCharacter;

        public override void Dispose() => this.port.Dispose();
    }
}
