// Stand-in for the driver framework the driver derives from (MindWorks.Nimbus): option parsing, session and
// identification, locking, the simulated-value cache, instrument error polling and the inherent IVI members.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Ivi.Driver;
using Ivi.Visa;

namespace MindWorks.Nimbus
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DriverPropertyAttribute : Attribute
    {
        public bool Lock { get; set; } = true;
        public bool SuppressPollInstrumentErrors { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DriverMethodAttribute : Attribute
    {
        public bool Lock { get; set; } = true;
        public bool SuppressPollInstrumentErrors { get; set; }
    }

    [AttributeUsage(AttributeTargets.Event)]
    public sealed class DriverEventAttribute : Attribute
    {
        public bool SuppressPollInstrumentErrors { get; set; }
    }

    public enum SimulationMode
    {
        ConstantValue,
        LastValue
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SimulationAttribute : Attribute
    {
        public SimulationAttribute(SimulationMode mode, string[] values)
        {
            this.Mode = mode;
            this.Values = values;
        }

        public SimulationMode Mode { get; }
        public string[] Values { get; }
        public string Default { get; set; }
    }

    /// <summary> The instrument's text for an enum member, used to send and to parse it. </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string command)
        {
            this.Command = command;
        }

        public string Command { get; }
    }

    /// <summary>
    /// Each builds a plain .NET exception, where IVI.NET has dedicated types such as
    /// IdQueryFailedException and OptionMissingException.
    /// </summary>
    public static class ErrorService
    {
        public static Exception IdQuery() =>
            new InvalidOperationException("Identity query failed: the instrument's model is not supported by this driver");

        public static Exception OptionMissing(string name) =>
            new ArgumentException(string.Format("The option '{0}' is missing", name));

        public static Exception InvalidOptionValue(string name, string value) =>
            new ArgumentException(string.Format("The value '{0}' is not valid for the option '{1}'", value, name));

        public static Exception OperationNotSupported(string interfaceName, string memberName) =>
            new NotSupportedException(string.Format("{0}.{1} is not supported by this instrument", interfaceName, memberName));

        public static Exception OperationNotAvailableInSimulationMode(string memberName) =>
            new InvalidOperationException(string.Format("{0} is not available in simulation mode", memberName));
    }

    public sealed class InitOptions
    {
        public bool SimulationEnabled { get; internal set; }
    }

    public sealed class DriverSession
    {
        public InitOptions InitOptions { get; } = new InitOptions();
        /// <summary> The DriverSetup option's key=value pairs, keyed in the spelling given. </summary>
        public Dictionary<string, string> DriverSetup { get; } = new Dictionary<string, string>();
        public string InstrumentManufacturer { get; internal set; } = string.Empty;
        public string InstrumentModel { get; internal set; } = string.Empty;
        public string InstrumentFirmwareRevision { get; internal set; } = string.Empty;
    }

    public abstract class Driver : IDisposable
    {
        private static readonly ConcurrentDictionary<string, object> SharedLocks = new ConcurrentDictionary<string, object>();
        private readonly Dictionary<string, object> simulatedValues = new Dictionary<string, object>();
        private object driverLock = new object();
        private int lockTimeout;
        private bool idQuery;
        private bool disposed;

        protected Driver()
        {
            this.DefaultImplementation = new DefaultImplementation(new InherentCapabilities(this));
        }

#pragma warning disable CS0067 // raised by no member of this driver family
        protected event EventHandler<WarningEventArgs> Warning;
        protected event EventHandler<CoercionEventArgs> Coercion;
        protected event EventHandler<InterchangeCheckWarningEventArgs> InterchangeCheckWarning;
#pragma warning restore CS0067

        public DriverSession Session { get; } = new DriverSession();
        protected DefaultImplementation DefaultImplementation { get; }
        protected IMessageBasedSession IO { get; private set; }
        protected Dictionary<Type, object> CollectionStyleRepCaps { get; } = new Dictionary<Type, object>();
        internal string ResourceName { get; private set; }
        internal string DriverSetupText { get; private set; } = string.Empty;

        protected void Initialize(string resourceName, bool idQuery, bool reset, string options, LockType lockType, string accessKey, int lockTimeout, int ioTimeout, int rpcTimeout)
        {
            this.ResourceName = resourceName;
            this.idQuery = idQuery;
            this.lockTimeout = lockTimeout;
            if (lockType == LockType.AppDomain)
            {
                this.driverLock = SharedLocks.GetOrAdd(accessKey ?? string.Empty, key => new object());
            }
            this.ParseOptions(options ?? string.Empty);
            try
            {
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO = GlobalResourceManager.Open(resourceName, ioTimeout);
                    this.InitializeIO();
                }
                this.InitializeIdentification();
                if (reset)
                {
                    this.DefaultImplementation.Inherent.Reset();
                }
            }
            catch
            {
                // A failed open leaves no driver to close, so the session it opened is closed here.
                this.IO?.Dispose();
                throw;
            }
        }

        /// <summary> "Simulate=true, Cache=false, DriverSetup=Model=Bench 30-20 XR; Key=Value": DriverSetup takes the rest. </summary>
        private void ParseOptions(string options)
        {
            int setup = options.IndexOf("DriverSetup", StringComparison.OrdinalIgnoreCase);
            if (setup >= 0)
            {
                this.DriverSetupText = options.Substring(options.IndexOf('=', setup) + 1).Trim();
                foreach (string pair in this.DriverSetupText.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    string[] keyValue = pair.Split('=', 2, StringSplitOptions.TrimEntries);
                    this.Session.DriverSetup[keyValue[0]] = keyValue.Length > 1 ? keyValue[1] : string.Empty;
                }
                options = options.Substring(0, setup);
            }
            InherentCapabilities inherent = this.DefaultImplementation.Inherent;
            foreach (string option in options.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] nameValue = option.Split('=', 2, StringSplitOptions.TrimEntries);
                string text = nameValue.Length > 1 ? nameValue[1] : string.Empty;
                bool value;
                // bool.TryParse takes only true or false, in any case. IVI option strings also
                // allow 1, 0, VI_TRUE and VI_FALSE, so those throw InvalidOptionValue here.
                if (!bool.TryParse(text, out value))
                {
                    throw ErrorService.InvalidOptionValue(nameValue[0], text);
                }
                // Only these four names are known: IVI's RecordCoercions and InterchangeCheck
                // throw as unknown. QueryInstrumentStatus is accepted, where the IVI option name
                // is QueryInstrStatus.
                switch (nameValue[0].ToLowerInvariant())
                {
                    case "simulate": this.Session.InitOptions.SimulationEnabled = value; break;
                    case "cache": inherent.Cache = value; break;
                    case "rangecheck": inherent.RangeCheck = value; break;
                    case "queryinstrumentstatus": inherent.QueryInstrumentStatus = value; break;
                    default: throw new ArgumentException(string.Format("Unknown option: {0}", nameValue[0]));
                }
            }
        }

        protected virtual void InitializeIO()
        {
        }

        /// <summary> Fills manufacturer, model and firmware revision from *IDN?, or from DriverSetup when simulating. </summary>
        protected virtual void InitializeIdentification()
        {
            if (this.Session.InitOptions.SimulationEnabled)
            {
                this.Session.InstrumentManufacturer = this.DefaultImplementation.Inherent.Vendor;
                this.Session.InstrumentModel = this.Session.DriverSetup.FirstOrDefault(kv => string.Equals(kv.Key, "Model", StringComparison.OrdinalIgnoreCase)).Value ?? string.Empty;
                this.Session.InstrumentFirmwareRevision = "Simulated";
            }
            else
            {
                string identity;
                this.IO.FormattedIO.PrintfAndFlush("*IDN?\n");
                this.IO.FormattedIO.Scanf<string>("%[^\n]%*t", out identity);
                string[] fields = identity.Split(',', StringSplitOptions.TrimEntries);
                this.Session.InstrumentManufacturer = fields[0];
                this.Session.InstrumentModel = fields.Length > 1 ? fields[1] : string.Empty;
                this.Session.InstrumentFirmwareRevision = fields.Length > 3 ? fields[3] : string.Empty;
            }
            this.CheckInstrumentSupported(this.idQuery);
        }

        internal virtual void CheckInstrumentSupported(bool idQuery)
        {
        }

        protected virtual void CleanupUnmanagedResources()
        {
        }

        /// <summary> Takes the re-entrant driver lock, waiting at most the lock timeout. </summary>
        protected IDisposable AcquireLock() => this.EnterLock(this.lockTimeout);

        internal IIviDriverLock EnterLock(double timeoutMilliseconds)
        {
            if (!Monitor.TryEnter(this.driverLock, TimeSpan.FromMilliseconds(timeoutMilliseconds)))
            {
                throw new TimeoutException(string.Format("The driver lock was not acquired within {0} ms", timeoutMilliseconds));
            }
            return new DriverLock(this.driverLock);
        }

        protected void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }
        }

        // [CallerMemberName] gives "Level" for IDrateRenOutputVoltage.Level and IDrateRenOutputCurrent.Level alike;
        // the calling accessor's own name ("...IDrateRenOutputVoltage.get_Level") tells the interfaces apart.
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool GetCacheValue(out object value, [CallerMemberName] string member = "") =>
            this.simulatedValues.TryGetValue(CacheKey(new StackFrame(1).GetMethod(), member), out value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateCacheValue(object value, [CallerMemberName] string member = "") =>
            this.simulatedValues[CacheKey(new StackFrame(1).GetMethod(), member)] = value;

        private static string CacheKey(MethodBase accessor, string member)
        {
            string name = accessor?.Name ?? string.Empty;
            return name.Substring(0, name.LastIndexOf('.') + 1) + member;
        }

        internal void InvalidateSimulatedValues() => this.simulatedValues.Clear();

        /// <summary> With QueryInstrumentStatus on, raises the instrument's next queued error. </summary>
        protected void PollInstrumentErrors()
        {
            // An instrument error surfaces here as InvalidOperationException, where IVI.NET
            // drivers raise InstrumentStatusException.
            if (this.DefaultImplementation.Inherent.QueryInstrumentStatus && !this.Session.InitOptions.SimulationEnabled)
            {
                ErrorQueryResult error = this.DefaultImplementation.Inherent.ErrorQuery();
                if (error.Code != 0)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Instrument error {0}: {1}", error.Code, error.Message));
                }
            }
        }

        internal void SetSimulation(bool simulate)
        {
            if (!simulate && this.IO == null)
            {
                throw new InvalidOperationException("Simulation cannot be turned off for a session opened in simulation");
            }
            this.Session.InitOptions.SimulationEnabled = simulate;
        }

        internal IMessageBasedFormattedIO Instrument => this.IO.FormattedIO;

        internal void CloseSession()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                this.CleanupUnmanagedResources();
                this.IO?.Dispose();
            }
        }

        public void Dispose()
        {
            using (this.AcquireLock())
            {
                this.CloseSession();
            }
        }

        private sealed class DriverLock : IIviDriverLock
        {
            private object heldLock;

            public DriverLock(object heldLock)
            {
                this.heldLock = heldLock;
            }

            public void Dispose()
            {
                if (this.heldLock != null)
                {
                    Monitor.Exit(this.heldLock);
                    this.heldLock = null;
                }
            }
        }
    }

    public sealed class DefaultImplementation
    {
        internal DefaultImplementation(InherentCapabilities inherent)
        {
            this.Inherent = inherent;
        }

        public InherentCapabilities Inherent { get; }
    }

    /// <summary> The inherent IVI members, from the session and the driver assembly's attributes. </summary>
    public sealed class InherentCapabilities
    {
        private readonly Driver driver;

        internal InherentCapabilities(Driver driver)
        {
            this.driver = driver;
        }

        private Assembly DriverAssembly => this.driver.GetType().Assembly;
        private bool Simulating => this.driver.Session.InitOptions.SimulationEnabled;

        public IIviDriverOperation DriverOperation => (IIviDriverOperation)this.driver;
        public IIviDriverIdentity Identity => (IIviDriverIdentity)this.driver;
        public IIviDriverUtility Utility => (IIviDriverUtility)this.driver;
        public string InstrumentManufacturer => this.driver.Session.InstrumentManufacturer;
        public string InstrumentModel => this.driver.Session.InstrumentModel;
        public string InstrumentFirmwareRevision => this.driver.Session.InstrumentFirmwareRevision;
        public string Identifier => this.driver.GetType().Name;
        public int SpecificationMajorVersion => this.SpecificationVersion.Major;
        public int SpecificationMinorVersion => this.SpecificationVersion.Minor;
        public string Description => this.DriverAssembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty;
        public string Revision => this.DriverAssembly.GetName().Version.ToString(3);
        public string Vendor => this.DriverAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty;
        /// <summary> No configuration store is read, so there is no logical name. </summary>
        public string LogicalName => string.Empty;
        public string IOResourceDescriptor => this.driver.ResourceName;
        public string DriverSetup => this.driver.DriverSetupText;
        public bool Cache { get; set; } = true;
        public bool RangeCheck { get; set; } = true;
        public bool QueryInstrumentStatus { get; set; }

        public bool Simulate
        {
            get => this.Simulating;
            set => this.driver.SetSimulation(value);
        }

        private Version SpecificationVersion => Version.Parse(this.Metadata("ClassSpecificationVersion"));

        private string Metadata(string key) =>
            this.DriverAssembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == key).Value;

        public string[] GetSupportedInstrumentModels() => this.Metadata("SupportedInstrumentModels").Split(',');

        public string[] GetGroupCapabilities() => this.Metadata("GroupCapabilities").Split(',');

        /// <summary> No interchangeability checks are recorded, so there is nothing to reset. </summary>
        public void ResetInterchangeCheck()
        {
        }

        public void InvalidateAllAttributes() => this.driver.InvalidateSimulatedValues();

        public ErrorQueryResult ErrorQuery()
        {
            if (this.Simulating)
            {
                return new ErrorQueryResult(0, "No error");
            }
            string reply;
            this.driver.Instrument.PrintfAndFlush("SYST:ERR?\n");
            this.driver.Instrument.Scanf<string>("%[^\n]%*t", out reply);
            string[] codeMessage = reply.Split(',', 2);
            return new ErrorQueryResult(int.Parse(codeMessage[0], CultureInfo.InvariantCulture), codeMessage.Length > 1 ? codeMessage[1].Trim().Trim('"') : string.Empty);
        }

        public SelfTestResult SelfTest()
        {
            int code = 0;
            if (!this.Simulating)
            {
                this.driver.Instrument.PrintfAndFlush("*TST?\n");
                this.driver.Instrument.Scanf<int>("%d%*t", out code);
            }
            return new SelfTestResult(code, code == 0 ? "Self test passed" : "Self test failed");
        }

        public void Reset()
        {
            if (!this.Simulating)
            {
                this.driver.Instrument.PrintfAndFlush("*RST\n");
            }
            this.driver.InvalidateSimulatedValues();
        }

        /// <summary>
        /// No driver default settings are applied after the reset, which IVI's ResetWithDefaults
        /// adds to Reset.
        /// </summary>
        public void ResetWithDefaults() => this.Reset();

        /// <summary> This family has no outputs to disable beyond what Reset does. </summary>
        public void Disable()
        {
        }

        public IIviDriverLock Lock() => this.driver.EnterLock(Timeout.Infinite);

        public IIviDriverLock Lock(PrecisionTimeSpan maxTime) => this.driver.EnterLock(maxTime.TotalMilliseconds);

        public void Close() => this.driver.CloseSession();
    }
}
