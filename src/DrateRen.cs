/*
 * Drives a DC power supply as an IVI driver built on the MindWorks Nimbus base class, offering the
 * IVI DCPwr class interfaces and the instrument-specific interfaces from one sealed object.
 * Construction calls Initialize, which leads the base class into InitializeIO, where line
 * termination and serial settings are fixed, and into InitializeIdentification, where the model
 * string is parsed into voltage, current and power ratings and the output-channel collection is
 * registered. Most members take the driver lock and check for disposal. They then either send a
 * newline-terminated SCPI command and parse the reply, or, when simulation is on, read or write a
 * cached value, and most end with PollInstrumentErrors. The sub-interfaces are all implemented
 * explicitly on this class, and their accessor properties return this, so every branch shares one
 * session, one lock and one simulation cache.
 */
namespace DralaFen.DrateRen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.Versioning;
    using System.ComponentModel;
    using System.Threading;
    using System.Text.RegularExpressions;
    
    using Ivi.Driver;

    /// <summary> This instrument driver package supports DralaFen DC power supply family </summary>
    public sealed class DrateRen : 
        MindWorks.Nimbus.Driver,
        IDrateRen,
        IDrateRenCalibration,
        IDrateRenOutput,
        IDrateRenOutputCurrent,
        IDrateRenOutputPower,
        IDrateRenOutputRemoteSense,
        IDrateRenOutputVoltage,
        IDrateRenStatus,
        IDrateRenStatusOperation,
        IDrateRenStatusQuestionable,
        IDrateRenStatusQuestionableHardware,
        IDrateRenStatusQuestionableTemperature,
        IDrateRenStatusStandardEvent,
        IDrateRenStatusStatusByte,
        Ivi.Driver.IIviDriver,
        Ivi.Driver.IIviDriverOperation,
        Ivi.Driver.IIviDriverIdentity,
        Ivi.Driver.IIviComponentIdentity,
        Ivi.Driver.IIviDriverUtility,
        Ivi.DCPwr.IIviDCPwrTrigger,
        Ivi.DCPwr.IIviDCPwr,
        IDrateRenSystem,
        IDrateRenSystemErrors
    {
        /// <summary>
        /// Rated output voltage parsed from the "voltage" group of the model string in
        /// InitializeIdentification; in this file it supplies the value that the voltage
        /// SetMaxLevel stores while simulating. For "Rack 60-25 XR" it is 60.
        /// </summary>
        internal double VoltageRating
        { get; private set; }

        /// <summary>
        /// Rated output current parsed from the "current" group of the model string; for "Bench
        /// 30.5-10 XR" it is 10. The current SetMaxLevel uses it as the simulated maximum.
        /// </summary>
        internal double CurrentRating
        { get; private set; }

        /// <summary>
        /// Rated output power, set from the family name rather than parsed from digits; the power
        /// SetMaxLevel stores it as the simulated maximum.
        /// </summary>
        internal double PowerRating
        { get; private set; }

        /// <summary> This instrument driver package supports DralaFen DC power supply family </summary>
        public DrateRen(
            string resourceName,
            bool idQuery,
            bool reset)
            : this(
                resourceName,
                idQuery,
                reset,
                String.Empty)
        {
            // Delegates to the four-argument constructor with an empty options string, so the
            // session opens with no lock type, an empty access key and the same fixed timeouts.
            return;
        }

        /// <summary> This instrument driver package supports DralaFen DC power supply family </summary>
        public DrateRen(
            string resourceName,
            bool idQuery,
            bool reset,
            string options)
        {
            // Opens the session with no multi-process lock and an empty access key. The three
            // numbers are milliseconds: 2000 for waiting on the lock, 2000 for each I/O operation,
            // 5000 for RPC.
            this.Initialize(
                resourceName,
                idQuery,
                reset,
                options,
                Ivi.Driver.LockType.None,
                String.Empty,
                2000,      // Lock Timeout Value
                2000,      // I/O Timeout
                5000);     // RPC Timeout
            return;
        }

        /// <summary>
        /// Like the other constructors, but the caller picks the lock type and the access key used
        /// to share the lock. Note that options comes last here yet is passed to Initialize in the
        /// same slot as before.
        /// </summary>
        public DrateRen(
            string resourceName,
            bool idQuery,
            bool reset,
            Ivi.Driver.LockType lockType,
            string accessKey,
            string options)
        {
            // Same timeouts as the other constructors; only the lock type and access key come from
            // the caller.
            this.Initialize(
                resourceName,
                idQuery,
                reset,
                options,
                lockType,
                accessKey,
                2000,      // Lock Timeout Value
                2000,      // I/O Timeout
                5000);     // RPC Timeout
            return;
        }

        /// <summary>
        /// Empty because this class holds no unmanaged handles of its own; the VISA session is
        /// owned and released through the base class.
        /// </summary>
        protected override void CleanupUnmanagedResources()
        {
        }


        /// <summary>
        /// Runs after the base class has opened the session and sets line-based framing for the
        /// session types that need it. A socket or serial session is set to end reads at a newline.
        /// Any other session kind keeps only what base.InitializeIO set.
        /// </summary>
        protected override void InitializeIO()
        {
            // Allow the base class to initialize I/O.
            base.InitializeIO();

			// The as-cast yields null for anything but a raw TCP socket session, so non-socket
			// sessions fall through to the serial check.
			Ivi.Visa.ITcpipSocketSession tcpip = this.IO as Ivi.Visa.ITcpipSocketSession;
			if (tcpip != null)
			{
				// Character 10 is the line feed. Enabling it makes each read stop at the end of
				// one reply line, which the "%[^\n]%*t" and "%f%*t" Scanf formats used throughout
				// depend on.
				tcpip.TerminationCharacter = 10; // New Line
				tcpip.TerminationCharacterEnabled = true;
				// Returning here keeps a socket session from being run through the serial
				// configuration below.
				return;
			}

			// Serial sessions need both the framing and the port settings, since a serial link has
			// no message boundaries of its own.
			Ivi.Visa.ISerialSession serial = this.IO as Ivi.Visa.ISerialSession;
			if (serial != null)
			{
				// Same line-feed framing as the socket case, so replies parse the same way
				// whatever the link.
				serial.TerminationCharacter = 10; // New Line
				serial.TerminationCharacterEnabled = true;

				// Default serial port settings.
				serial.BaudRate = 57600;
				// Together with the baud rate set above, this gives a fixed 57600 baud, 8 data
				// bits, no parity, one stop bit, no flow control link; an instrument set to other
				// port settings will not be understood.
				serial.FlowControl = Ivi.Visa.SerialFlowControlModes.None;
				serial.Parity = Ivi.Visa.SerialParity.None;
				serial.DataBits = 8;
				serial.StopBits = Ivi.Visa.SerialStopBitsMode.One;
				// No terminator is added on write, so every command string in this class carries
				// its own trailing "\n"; removing it from a command would leave the instrument
				// waiting.
				serial.WriteTermination = Ivi.Visa.SerialTerminationMethod.None;
				// Reads end when the termination character set above arrives, so one Scanf
				// consumes exactly one reply line.
				serial.ReadTermination = Ivi.Visa.SerialTerminationMethod.TerminationCharacter;

				return;
			}
        }

        /// <summary>
        /// Validates the model string reported by the session and derives the ratings the
        /// SetMaxLevel methods fall back on when simulating. The ratings must be set before the
        /// output channel is created, since that object receives this driver.
        /// </summary>
        protected override void InitializeIdentification()
        {
            // Allow the base class to initialize part of the identification.
            base.InitializeIdentification();

            // The model string is checked again here even after CheckInstrumentSupported, because
            // the named groups are needed to fill the ratings. For "Rack 60-25 XR" the groups hold
            // family "Rack", voltage "60" and current "25".
            Match modelMatch = ModelValidationExpression.Match(this.Session.InstrumentModel);
            if (!modelMatch.Success)
            {
                // Any model the expression rejects stops initialization here, so a driver object
                // never exists with unset ratings.
                throw new InvalidOperationException(string.Format("Unrecognized model: {0}", this.Session.InstrumentModel));
            }

            // Invariant culture makes "30.5" parse as thirty and a half on every machine; under a
            // culture with a comma decimal separator a culture-sensitive parse would misread it.
            // The regex already guarantees the group is digits with an optional fractional part,
            // so the parse cannot fail on format.
            this.VoltageRating = double.Parse(modelMatch.Groups["voltage"].Value, CultureInfo.InvariantCulture);
            this.CurrentRating = double.Parse(modelMatch.Groups["current"].Value, CultureInfo.InvariantCulture);
            // Power rating follows the family group alone, not the voltage or current: "Bench"
            // gives 600 and anything else the regex accepts, which can only be "Rack", gives 1500.
            // The comparison ignores case as the regex does, so "bench 30-20 XR" gets 600 too.
            this.PowerRating = string.Equals(modelMatch.Groups["family"].Value, "Bench", StringComparison.OrdinalIgnoreCase) ? 600 : 1500;
            // Registers the output-channel repeated capability under its type key; the DCPwr
            // Outputs property later fetches it by the same key and casts it to the IVI output
            // collection.
            this.CollectionStyleRepCaps[typeof(DrateRenOutputChannel)] = new DrateRenOutputChannel(this);
        }

        /// <summary>
        /// Accepts a family word, whitespace, a voltage, a hyphen, a current and the suffix XR,
        /// with optional whitespace around the parts and nothing else on the line.
        /// IgnorePatternWhitespace makes the literal spaces in the pattern meaningless, so only \s
        /// tokens match blanks. Examples: "Bench 30.5-10 XR" and " rack 60 - 25xr " match;
        /// "Rack60-25XR" fails because at least one blank must follow the family; "Bench 30.-10 XR"
        /// fails because a decimal point needs digits after it.
        /// </summary>
        private static Regex ModelValidationExpression { get; } = new Regex(@"^( \s* (?<family>Bench|Rack) \s+ (?<voltage>\d+(\.\d+)?) \s* - \s* (?<current>\d+(\.\d+)?) \s* XR \s*)$", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Checks the model only when an ID query was requested or simulation is on; with neither,
        /// this method accepts any model.
        /// </summary>
        internal override void CheckInstrumentSupported(bool idQuery)
        {
            // In simulation the model string comes from the driver setup options, so an unknown
            // model there is reported as a bad option rather than a failed ID query.
            if (idQuery || this.Session.InitOptions.SimulationEnabled)
            {
                if (!ModelValidationExpression.IsMatch(this.Session.InstrumentModel))
                {
                    if (idQuery)
                    {
                        // A requested ID query takes precedence, so with both idQuery and
                        // simulation on, a mismatch reports the ID query error and the option
                        // search below is skipped.
                        throw MindWorks.Nimbus.ErrorService.IdQuery();
                    }
                    string modelName = string.Empty;
                    // Walks the driver setup entries looking for a key named "model" in any letter
                    // case.
                    foreach (KeyValuePair<string, string> de in (IEnumerable<KeyValuePair<string, string>>)this.Session.DriverSetup)
                    {
                        if (String.Equals(de.Key, "model", StringComparison.OrdinalIgnoreCase))
                        {
                            // The key is kept in its original spelling, such as "MODEL", so the
                            // index lookup below uses the exact key present in the setup.
                            modelName = de.Key;
                            break;
                        }
                    }
                    // No model key means the simulated model came from somewhere other than the
                    // setup string, so the error asks for the missing option by name.
                    if (string.IsNullOrEmpty(modelName))
                    {
                        throw MindWorks.Nimbus.ErrorService.OptionMissing("Model");
                    }

                    // The model option exists but its value is not a supported model, so the error
                    // reports that key and its value.
                    throw MindWorks.Nimbus.ErrorService.InvalidOptionValue(modelName, this.Session.DriverSetup[modelName]);
                }
            }
        }

        #region Inherent capabilities

        /// <summary>
        /// Returns the inherent operation interface held by the base class's default
        /// implementation; the lock and disposal check keep it from being handed out once the
        /// driver is closed.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        public Ivi.Driver.IIviDriverOperation DriverOperation
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.DriverOperation;
                }
            }
        }

        /// <summary>
        /// Hands back the inherent identity object under the lock after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        public Ivi.Driver.IIviDriverIdentity Identity
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.Identity;
                }
            }
        }

        /// <summary>
        /// Hands back the inherent utility object under the lock after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        public Ivi.Driver.IIviDriverUtility Utility
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.Utility;
                }
            }
        }

        /// <summary>
        /// Closing goes through the default implementation under the lock, so it cannot run between
        /// another thread's command and its reply.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        public void Close()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                this.DefaultImplementation.Inherent.Close();
            }
        }

        /// <summary>
        /// Identity strings are read without taking the driver lock, as marked by Lock = false;
        /// only the disposal check guards them.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviDriverIdentity.InstrumentManufacturer
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.InstrumentManufacturer;
            }
        }

        /// <summary>
        /// Read without the lock; the value is whatever model string the default implementation
        /// holds, the same text the regex above was matched against.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviDriverIdentity.InstrumentModel
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.InstrumentModel;
            }
        }

        /// <summary>
        /// Read without the lock; only the disposal check runs before delegating.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviDriverIdentity.InstrumentFirmwareRevision
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.InstrumentFirmwareRevision;
            }
        }

        /// <summary>
        /// Read without the lock; delegates directly after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviDriverIdentity.Identifier
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.Identifier;
            }
        }

        /// <summary>
        /// Read without the lock; the value comes from the default implementation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        int Ivi.Driver.IIviDriverIdentity.SpecificationMajorVersion
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.SpecificationMajorVersion;
            }
        }

        /// <summary>
        /// Read without the lock; the value comes from the default implementation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        int Ivi.Driver.IIviDriverIdentity.SpecificationMinorVersion
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.SpecificationMinorVersion;
            }
        }

        /// <summary>
        /// Taken under the lock, unlike the identity strings above; the list comes from the default
        /// implementation.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        string[] Ivi.Driver.IIviDriverIdentity.GetSupportedInstrumentModels()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.GetSupportedInstrumentModels();
            }
        }

        /// <summary>
        /// Taken under the lock; the group list comes from the default implementation.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        string[] Ivi.Driver.IIviDriverIdentity.GetGroupCapabilities()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.GetGroupCapabilities();
            }
        }

        /// <summary>
        /// Subscriptions to the interface's Warning event are forwarded to this driver's own
        /// Warning event, with adding and removing serialized by the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverEvent(SuppressPollInstrumentErrors = true)]
        event EventHandler<Ivi.Driver.WarningEventArgs> Ivi.Driver.IIviDriverOperation.Warning
        {
            add
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.Warning += value;
                }
            }
            remove
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.Warning -= value;
                }
            }
        }

        /// <summary>
        /// Coercion handlers are attached to this driver's Coercion event under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverEvent(SuppressPollInstrumentErrors = true)]
        event EventHandler<Ivi.Driver.CoercionEventArgs> Ivi.Driver.IIviDriverOperation.Coercion
        {
            add
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.Coercion += value;
                }
            }
            remove
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.Coercion -= value;
                }
            }
        }

        /// <summary>
        /// Interchange-check handlers are attached to this driver's InterchangeCheckWarning event
        /// under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverEvent(SuppressPollInstrumentErrors = true)]
        event EventHandler<Ivi.Driver.InterchangeCheckWarningEventArgs> Ivi.Driver.IIviDriverOperation.InterchangeCheckWarning
        {
            add
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.InterchangeCheckWarning += value;
                }
            }
            remove
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.InterchangeCheckWarning -= value;
                }
            }
        }

        /// <summary>
        /// Logical name as held by the default implementation, read under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviDriverOperation.LogicalName
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.LogicalName;
                }
            }
        }

        /// <summary>
        /// The resource descriptor as held by the default implementation, read under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviDriverOperation.IOResourceDescriptor
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.IOResourceDescriptor;
                }
            }
        }

        /// <summary>
        /// Both directions pass straight to the default implementation; this class keeps no copy of
        /// the caching flag.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        bool Ivi.Driver.IIviDriverOperation.Cache
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.Cache;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.DefaultImplementation.Inherent.Cache = value;
                }
            }
        }

        /// <summary>
        /// Both directions delegate to the default implementation under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        bool Ivi.Driver.IIviDriverOperation.QueryInstrumentStatus
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.QueryInstrumentStatus;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.DefaultImplementation.Inherent.QueryInstrumentStatus = value;
                }
            }
        }

        /// <summary>
        /// Both directions delegate to the default implementation under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        bool Ivi.Driver.IIviDriverOperation.RangeCheck
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.RangeCheck;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.DefaultImplementation.Inherent.RangeCheck = value;
                }
            }
        }

        /// <summary>
        /// Both directions delegate to the default implementation. The members below branch on
        /// Session.InitOptions.SimulationEnabled, not on this property.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        bool Ivi.Driver.IIviDriverOperation.Simulate
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.Simulate;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    this.DefaultImplementation.Inherent.Simulate = value;
                }
            }
        }

        /// <summary>
        /// Returns the driver setup text as held by the default implementation;
        /// CheckInstrumentSupported reads the parsed Session.DriverSetup entries instead.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviDriverOperation.DriverSetup
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this.DefaultImplementation.Inherent.DriverSetup;
                }
            }
        }

        /// <summary>
        /// Delegates under the lock after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        void Ivi.Driver.IIviDriverOperation.ResetInterchangeCheck()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                this.DefaultImplementation.Inherent.ResetInterchangeCheck();
            }
        }

        /// <summary>
        /// Delegates under the lock; the cached simulation values stored by the setters in this
        /// class are managed by the base class.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        void Ivi.Driver.IIviDriverOperation.InvalidateAllAttributes()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                this.DefaultImplementation.Inherent.InvalidateAllAttributes();
            }
        }

        /// <summary>
        /// The inherent error query is delegated, unlike the GetNextError method further down,
        /// which sends its own SYST:ERR? command.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        Ivi.Driver.ErrorQueryResult Ivi.Driver.IIviDriverUtility.ErrorQuery()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.ErrorQuery();
            }
        }

        /// <summary>
        /// Self-test runs through the default implementation under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        Ivi.Driver.SelfTestResult Ivi.Driver.IIviDriverUtility.SelfTest()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.SelfTest();
            }
        }

        /// <summary>
        /// Delegates under the lock after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        void Ivi.Driver.IIviDriverUtility.Disable()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                this.DefaultImplementation.Inherent.Disable();
            }
        }

        /// <summary>
        /// Delegates under the lock after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        void Ivi.Driver.IIviDriverUtility.ResetWithDefaults()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                this.DefaultImplementation.Inherent.ResetWithDefaults();
            }
        }

        /// <summary>
        /// Reset runs through the default implementation under the lock.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        void Ivi.Driver.IIviDriverUtility.Reset()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                this.DefaultImplementation.Inherent.Reset();
            }
        }

        /// <summary>
        /// Marked Lock = false and not wrapped in AcquireLock, so asking for the lock does not
        /// first take it; the lock object comes from the default implementation.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(Lock = false, SuppressPollInstrumentErrors = true)]
        Ivi.Driver.IIviDriverLock Ivi.Driver.IIviDriverUtility.Lock()
        {
            this.CheckDisposed();
            return this.DefaultImplementation.Inherent.Lock();
        }

        /// <summary>
        /// Same as the parameterless Lock but passes the caller's maximum wait through unchanged.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(Lock = false, SuppressPollInstrumentErrors = true)]
        Ivi.Driver.IIviDriverLock Ivi.Driver.IIviDriverUtility.Lock(Ivi.Driver.PrecisionTimeSpan maxTime)
        {
            this.CheckDisposed();
            return this.DefaultImplementation.Inherent.Lock(maxTime);
        }

        /// <summary>
        /// Component identity is read without the lock; only the disposal check runs.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviComponentIdentity.Description
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.Description;
            }
        }

        /// <summary>
        /// Read without the lock after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviComponentIdentity.Revision
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.Revision;
            }
        }

        /// <summary>
        /// Read without the lock after the disposal check.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(Lock = false, SuppressPollInstrumentErrors = true)]
        string Ivi.Driver.IIviComponentIdentity.Vendor
        {
            get
            {
                this.CheckDisposed();
                return this.DefaultImplementation.Inherent.Vendor;
            }
        }

        #endregion

        #region IviDCPwr class-compliant interface

        /// <summary>
        /// Fetched under the lock so the collection cannot be read while a disposal is in progress.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        Ivi.DCPwr.IIviDCPwrOutputCollection Ivi.DCPwr.IIviDCPwr.Outputs
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    // The outputs collection is the repeated-capability collection registered for
                    // DrateRenOutputChannel.
                    return (Ivi.DCPwr.IIviDCPwrOutputCollection)this.CollectionStyleRepCaps[typeof(DrateRenOutputChannel)];
                }
            }
        }

        /// <summary>
        /// The driver object implements the trigger interface itself, so this returns the same
        /// instance.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        Ivi.DCPwr.IIviDCPwrTrigger Ivi.DCPwr.IIviDCPwr.Trigger
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Always throws after the lock and disposal check, so a disposed driver reports disposal
        /// rather than the unsupported operation.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void Ivi.DCPwr.IIviDCPwrTrigger.Abort()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                throw MindWorks.Nimbus.ErrorService.OperationNotSupported("IIviDCPwrTrigger", "Abort");
            }
        }

        /// <summary>
        /// Always throws the unsupported-operation error naming the interface and method.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void Ivi.DCPwr.IIviDCPwrTrigger.Initiate()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                throw MindWorks.Nimbus.ErrorService.OperationNotSupported("IIviDCPwrTrigger", "Initiate");
            }
        }

        /// <summary>
        /// Always throws the unsupported-operation error naming the interface and method.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void Ivi.DCPwr.IIviDCPwrTrigger.SendSoftwareTrigger()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                throw MindWorks.Nimbus.ErrorService.OperationNotSupported("IIviDCPwrTrigger", "SendSoftwareTrigger");
            }
        }

        #endregion

        #region Root interface

        /// <summary>
        /// Returns this driver cast to its system interface; the object carries every
        /// sub-interface, so no separate object is created.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        public IDrateRenSystem System
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its status interface, sharing the session and lock.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        public IDrateRenStatus Status
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its calibration interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        public IDrateRenCalibration Calibration
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its single-output interface, whose members below talk to the
        /// instrument directly.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        public IDrateRenOutput Output
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        #endregion

        #region System

        /// <summary>
        /// Refused in simulation because there is no I/O session whose timeout could be read or
        /// set.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        Ivi.Driver.PrecisionTimeSpan IDrateRenSystem.IOTimeout
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        throw MindWorks.Nimbus.ErrorService.OperationNotAvailableInSimulationMode("IOTimeout");
                    }
                    // Converts the session's integer milliseconds, for example 2000 from
                    // construction, into a precision time span.
                    return Ivi.Driver.PrecisionTimeSpan.FromMilliseconds(this.IO.TimeoutMilliseconds);
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        throw MindWorks.Nimbus.ErrorService.OperationNotAvailableInSimulationMode("IOTimeout");
                    }
                    // The cast drops any fraction, so a span of 1500.7 ms sets a 1500 ms timeout.
                    this.IO.TimeoutMilliseconds = (int)value.TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Exposes the session's formatted I/O for raw SCPI; refused in simulation since there is
        /// no session.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        Ivi.Visa.IMessageBasedFormattedIO IDrateRenSystem.DirectIO
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        throw MindWorks.Nimbus.ErrorService.OperationNotAvailableInSimulationMode("DirectIO");
                    }
                    return this.IO.FormattedIO;
                }
            }
        }

        /// <summary>
        /// Reading raw bytes needs a real session, so simulation is rejected first.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        byte[] IDrateRenSystem.ReadBytes()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    throw MindWorks.Nimbus.ErrorService.OperationNotAvailableInSimulationMode("ReadBytes");
                }
                // Reads straight from the raw I/O, bypassing the formatted layer.
                return this.IO.RawIO.Read();
            }
        }

        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        string IDrateRenSystem.ReadString()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    throw MindWorks.Nimbus.ErrorService.OperationNotAvailableInSimulationMode("ReadString");
                }
                return this.IO.RawIO.ReadString();
            }
        }

        /// <summary>
        /// Null is rejected before the simulation check, so a null buffer raises
        /// ArgumentNullException even when simulating.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        void IDrateRenSystem.WriteBytes(byte[] Buffer)
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (Buffer == null)
                {
                    throw new ArgumentNullException("Buffer");
                }
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    throw MindWorks.Nimbus.ErrorService.OperationNotAvailableInSimulationMode("WriteBytes");
                }
                // The bytes go out through raw I/O exactly as given.
                this.IO.RawIO.Write(Buffer);
            }
        }

        /// <summary>
        /// Null is checked before simulation, as in WriteBytes.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod(SuppressPollInstrumentErrors = true)]
        void IDrateRenSystem.WriteString(string Data)
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (Data == null)
                {
                    throw new ArgumentNullException("Data");
                }
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    throw MindWorks.Nimbus.ErrorService.OperationNotAvailableInSimulationMode("WriteString");
                }
                // The string is written by raw I/O as given; unlike the driver's own commands,
                // this method adds no "\n", so the caller supplies any terminator the instrument
                // needs.
                this.IO.RawIO.Write(Data);
            }
        }

        /// <summary>
        /// Simulated as LastValue: a simulated read returns what the setter last stored, or
        /// Disabled before any set.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "Disabled")]
        AnalogOutputMode IDrateRenSystem.AnalogOutputMode
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    AnalogOutputMode result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        // GetCacheValue reports false when nothing has been stored yet, so the
                        // default Disabled is returned instead of a failed cast.
                        result = this.GetCacheValue(out cached) ? (AnalogOutputMode)cached : AnalogOutputMode.Disabled;
                    }
                    else
                    {
                        // The query is flushed before reading so the reply is in flight when Scanf
                        // waits.
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD:AOUT?\n");
                        // "%[^\n]" takes the whole reply line as the text parsed into the enum,
                        // and "%*t" discards the rest up to the terminator so the next command
                        // starts with an empty input buffer.
                        this.IO.FormattedIO.Scanf<AnalogOutputMode>("%[^\n]%*t", out result);
                    }
                    // Runs in both modes, so a command rejected by the instrument surfaces as an
                    // error right after this read.
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        // In simulation the value is only stored, for the getter above to return.
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // The enum value is formatted with %s, so the instrument must accept the
                        // text form produced for it; the getter parses that same form back.
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD:AOUT %s\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// ConstantValue simulation: a simulated read returns the fixed text shown below, since
        /// nothing sets it.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "(DCPSUPPLY WITH MEASURE)")]
        string IDrateRenSystem.Capabilities
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    string result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        // Same text as the attribute's Default, so simulated reads stay consistent
                        // with the declared value.
                        result = "(DCPSUPPLY WITH MEASURE)";
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("SYST:CAP?\n");
                        // The whole reply line is returned as raw text, unparsed.
                        this.IO.FormattedIO.Scanf<string>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// LastValue simulation with Remote before any set; the real query reads SYST:MOD?.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "Remote")]
        ControlSource IDrateRenSystem.ControlSource
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    ControlSource result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        // Falls back to Remote when no value has been stored in simulation.
                        result = this.GetCacheValue(out cached) ? (ControlSource)cached : ControlSource.Remote;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD?\n");
                        this.IO.FormattedIO.Scanf<ControlSource>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // Shares the SYST:MOD header with the analog commands, which add sub-nodes
                        // after it.
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD %s\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Constant in simulation; on hardware it reads the stored self-test verdict line rather
        /// than running a new test.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "Selftest passed")]
        string IDrateRenSystem.LastSelfTestResult
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    string result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = "Selftest passed";
                    }
                    else
                    {
                        // Queries the last self-test result; ClearSelfTestResults clears what this
                        // reads.
                        this.IO.FormattedIO.PrintfAndFlush("TEST:SELF:QUER?\n");
                        this.IO.FormattedIO.Scanf<string>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Constant in simulation; on hardware the reply line is returned as text.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "1999.0")]
        string IDrateRenSystem.ScpiVersion
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    string result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = "1999.0";
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("SYST:VERS?\n");
                        this.IO.FormattedIO.Scanf<string>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Does nothing but poll errors in simulation; on hardware it sends the clear command with
        /// no reply to read.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenSystem.ClearSelfTestResults()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO.FormattedIO.PrintfAndFlush("TEST:SELF:CLE\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// The voltage and current scaling levels share one query, SYST:MOD:ASC?, whose reply holds
        /// two comma-separated fields.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "Volt3")]
        AnalogScalingLevel IDrateRenSystem.AnalogVoltageScalingLevel
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    AnalogScalingLevel result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        // Defaults to Volt3 until a simulated set stores a level.
                        result = this.GetCacheValue(out cached) ? (AnalogScalingLevel)cached : AnalogScalingLevel.Volt3;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD:ASC?\n");
                        // "%*[^,]," skips everything up to and including the first comma, and
                        // "%[^\n]" takes the rest of the line, so this property reads the second
                        // field. With a reply "X,Y" the voltage level parses from "Y".
                        this.IO.FormattedIO.Scanf<AnalogScalingLevel>("%*[^,],%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // The VOLT keyword selects which field the instrument changes; the current
                        // setter sends CURR with the same shape.
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD:ASC VOLT,%s\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Reads the same two-field reply as the voltage level but keeps the other field; LastValue
        /// simulation with Volt3 before any set.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "Volt3")]
        AnalogScalingLevel IDrateRenSystem.AnalogCurrentScalingLevel
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    AnalogScalingLevel result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (AnalogScalingLevel)cached : AnalogScalingLevel.Volt3;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD:ASC?\n");
                        // "%[^,]" takes the text before the first comma and "%*t" drops the rest,
                        // so with a reply "X,Y" the current level parses from "X".
                        this.IO.FormattedIO.Scanf<AnalogScalingLevel>("%[^,],%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // Sends CURR with the level so only the current field changes.
                        this.IO.FormattedIO.PrintfAndFlush("SYST:MOD:ASC CURR,%s\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Sends the save command on hardware; in simulation there is nothing to save, and only the
        /// error poll runs.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenSystem.SaveState()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO.FormattedIO.PrintfAndFlush("SYST:CONF:SAVE\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// Returns this driver as its system-errors interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenSystemErrors IDrateRenSystem.Errors
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Sends *CLS on hardware; in simulation only the error poll runs.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenStatus.Clear()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO.FormattedIO.PrintfAndFlush("*CLS\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// Presets the status enable registers on hardware; in simulation nothing is sent.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenStatus.Preset()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO.FormattedIO.PrintfAndFlush("STAT:PRES\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// Sends *OPC, which asks the instrument to flag operation complete in its event status;
        /// nothing is read back.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenStatus.SetOperationComplete()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO.FormattedIO.PrintfAndFlush("*OPC\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// Returns this driver as its operation-status interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenStatusOperation IDrateRenStatus.Operation
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its questionable-status interface, which itself leads to the
        /// hardware and temperature registers.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenStatusQuestionable IDrateRenStatus.Questionable
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its standard-event interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenStatusStandardEvent IDrateRenStatus.StandardEvent
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its status-byte interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenStatusStatusByte IDrateRenStatus.StatusByte
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Constant None in simulation because no status bits can be produced without hardware.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        OperationStatusFlags IDrateRenStatusOperation.ConditionRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    OperationStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = OperationStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:OPER:COND?\n");
                        // The reply line is read as a 64-bit integer and cast to the flags enum,
                        // so each set bit maps to one flag; for example, a reply of 5 sets the
                        // flags with values 1 and 4.
                        result = (OperationStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// A 16-bit enable mask; LastValue simulation returns the last mask set, or 0 before any.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "0")]
        short IDrateRenStatusOperation.EnableRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    short result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        // The cached object is unboxed as short, matching what the setter stores
                        // from its short value.
                        result = this.GetCacheValue(out cached) ? (short)cached : (short)0;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:OPER:ENAB?\n");
                        // "%d" reads the integer and "%*t" discards the rest of the line.
                        this.IO.FormattedIO.Scanf<short>("%d%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // The mask goes out as a decimal integer, so 0x0410 is sent as 1040.
                        this.IO.FormattedIO.PrintfAndFlush("STAT:OPER:ENAB %d\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Constant None in simulation; on hardware the event register is read the same way as the
        /// condition register.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        OperationStatusFlags IDrateRenStatusOperation.EventRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    OperationStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = OperationStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:OPER?\n");
                        // Parsed as a 64-bit integer and cast to the flags enum, as for the
                        // condition register.
                        result = (OperationStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Sends a two-point current calibration: two set values each paired with the value
        /// measured externally. In simulation only the error poll runs.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenCalibration.ConfigureCurrent(double setCurrent1, double measuredCurrent1, double setCurrent2, double measuredCurrent2)
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    // Each number is written with up to 15 significant digits, so
                    // ConfigureCurrent(1, 0.98, 10, 9.97) sends "CAL:CALC:CURR:PAR
                    // 1,0.98,10,9.97".
                    this.IO.FormattedIO.PrintfAndFlush("CAL:CALC:CURR:PAR %0.15g,%0.15g,%0.15g,%0.15g\n", setCurrent1, measuredCurrent1, setCurrent2, measuredCurrent2);
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// Two-point voltage calibration with the same argument order as the current version.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenCalibration.ConfigureVoltage(double setVoltage1, double measuredVoltage1, double setVoltage2, double measuredVoltage2)
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    // Same formatting, so ConfigureVoltage(1, 0.99, 20, 19.96) sends
                    // "CAL:CALC:VOLT:PAR 1,0.99,20,19.96".
                    this.IO.FormattedIO.PrintfAndFlush("CAL:CALC:VOLT:PAR %0.15g,%0.15g,%0.15g,%0.15g\n", setVoltage1, measuredVoltage1, setVoltage2, measuredVoltage2);
                }
                this.PollInstrumentErrors();
            }
        }

        #endregion

        #region Output

        /// <summary>
        /// LastValue simulation with false before any set; on hardware it reads OUTP:AUTO?.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "False")]
        bool IDrateRenOutput.AutoStartEnabled
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    bool result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (bool)cached : false;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("OUTP:AUTO?\n");
                        // The reply line is parsed as a bool by Scanf.
                        this.IO.FormattedIO.Scanf<bool>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // The bool goes out through %s, so the instrument receives the text form
                        // Scanf's formatting gives a bool.
                        this.IO.FormattedIO.PrintfAndFlush("OUTP:AUTO %s\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Output on/off state; LastValue simulation defaulting to false, so a simulated supply
        /// starts with its output off.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "False")]
        bool IDrateRenOutput.Enabled
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    bool result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (bool)cached : false;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("OUTP?\n");
                        this.IO.FormattedIO.Scanf<bool>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // On hardware this switches the output; in simulation the setter only
                        // caches the value.
                        this.IO.FormattedIO.PrintfAndFlush("OUTP %s\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Returns this driver as its output-current interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenOutputCurrent IDrateRenOutput.Current
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its output-voltage interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenOutputVoltage IDrateRenOutput.Voltage
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its output-power interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenOutputPower IDrateRenOutput.Power
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its remote-sense interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenOutputRemoteSense IDrateRenOutput.RemoteSense
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        #endregion

        #region Output current

        /// <summary>
        /// Current setpoint; LastValue simulation starting at 3.5 until set, and also the value the
        /// current SetMinLevel and SetMaxLevel write while simulating.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "3.5")]
        double IDrateRenOutputCurrent.Level
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    double result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        // Before any simulated set this returns 3.5; after setting 2, it returns
                        // 2.
                        result = this.GetCacheValue(out cached) ? (double)cached : 3.5;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("CURR?\n");
                        // "%f" reads a number such as "3.500", and "%*t" drops whatever follows on
                        // the line.
                        this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // Up to 15 significant digits keep the double without noise: 0.1 goes out
                        // as "0.1" and 12.5 as "12.5".
                        this.IO.FormattedIO.PrintfAndFlush("CURR %0.15g\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Over-current protection threshold; LastValue simulation with 5.5 before any set.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "5.5")]
        double IDrateRenOutputCurrent.OverProtectionLevel
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    double result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (double)cached : 5.5;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("CURR:PROT?\n");
                        this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // Sent with the same 15-digit formatting as the setpoint.
                        this.IO.FormattedIO.PrintfAndFlush("CURR:PROT %0.15g\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// A live measurement rather than a setting; in simulation it returns 0 whatever level was
        /// set.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        double IDrateRenOutputCurrent.Measure()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                double result;
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    // Always zero in simulation, even after a simulated Level of 3.5.
                    result = 0d;
                }
                else
                {
                    this.IO.FormattedIO.PrintfAndFlush("MEAS:CURR?\n");
                    this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                }
                this.PollInstrumentErrors();
                return result;
            }
        }

        /// <summary>
        /// In simulation SetMaxLevel stores the model's current rating through the Level setter,
        /// as the voltage and power versions store theirs.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenOutputCurrent.SetMaxLevel()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                // Going through the Level setter keeps the cache where the Level getter reads it;
                // with "Rack 60-25 XR" a simulated read of Level then returns 25.
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    ((IDrateRenOutputCurrent)this).Level = this.CurrentRating;
                }
                else
                {
                    // On hardware the instrument picks its own maximum; the driver's rating is not
                    // sent.
                    this.IO.FormattedIO.PrintfAndFlush("CURR MAX\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// Sets the current setpoint to its minimum; in simulation this is stored as 0 through the
        /// Level setter.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenOutputCurrent.SetMinLevel()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    ((IDrateRenOutputCurrent)this).Level = 0d;
                }
                else
                {
                    // The instrument resolves MIN itself; no number is sent.
                    this.IO.FormattedIO.PrintfAndFlush("CURR MIN\n");
                }
                this.PollInstrumentErrors();
            }
        }

        #endregion

        #region Output voltage

        /// <summary>
        /// Live voltage measurement; always 0 in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        double IDrateRenOutputVoltage.Measure()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                double result;
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    result = 0d;
                }
                else
                {
                    this.IO.FormattedIO.PrintfAndFlush("MEAS:VOLT?\n");
                    this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                }
                this.PollInstrumentErrors();
                return result;
            }
        }

        /// <summary>
        /// Over-voltage protection threshold; LastValue simulation with 35 before any set.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "35")]
        double IDrateRenOutputVoltage.OverProtectionLevel
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    double result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (double)cached : 35d;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("VOLT:PROT?\n");
                        this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("VOLT:PROT %0.15g\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Voltage setpoint; LastValue simulation starting at 25, and the value the voltage
        /// SetMinLevel and SetMaxLevel write while simulating.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "25")]
        double IDrateRenOutputVoltage.Level
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    double result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (double)cached : 25d;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("VOLT?\n");
                        // Parses a reply such as "25.000" into 25.
                        this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // A setpoint of 12.5 goes out as "VOLT 12.5".
                        this.IO.FormattedIO.PrintfAndFlush("VOLT %0.15g\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// In simulation the voltage level cache becomes 0 through the Level setter.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenOutputVoltage.SetMinLevel()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    ((IDrateRenOutputVoltage)this).Level = 0d;
                }
                else
                {
                    this.IO.FormattedIO.PrintfAndFlush("VOLT MIN\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// In simulation the voltage level becomes the model rating; "Bench 30.5-10 XR" stores
        /// 30.5.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenOutputVoltage.SetMaxLevel()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    ((IDrateRenOutputVoltage)this).Level = this.VoltageRating;
                }
                else
                {
                    // On hardware MAX is sent and the instrument decides the value.
                    this.IO.FormattedIO.PrintfAndFlush("VOLT MAX\n");
                }
                this.PollInstrumentErrors();
            }
        }

        #endregion

        #region Output power

        /// <summary>
        /// Over-power protection threshold; LastValue simulation with 500 before any set.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "500")]
        double IDrateRenOutputPower.OverProtectionLevel
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    double result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (double)cached : 500d;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("POW:PROT?\n");
                        this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // Sent with 15 significant digits, so 450 goes out as "POW:PROT 450".
                        this.IO.FormattedIO.PrintfAndFlush("POW:PROT %0.15g\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Power setpoint; LastValue simulation starting at 300.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "300")]
        double IDrateRenOutputPower.Level
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    double result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (double)cached : 300d;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("POW?\n");
                        this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("POW %0.15g\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// In simulation the power level cache becomes 0 through the Level setter.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenOutputPower.SetMinLevel()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    ((IDrateRenOutputPower)this).Level = 0d;
                }
                else
                {
                    this.IO.FormattedIO.PrintfAndFlush("POW MIN\n");
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// In simulation the power level becomes the family rating, so a Rack model stores 1500 and
        /// a Bench model 600.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenOutputPower.SetMaxLevel()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    ((IDrateRenOutputPower)this).Level = this.PowerRating;
                }
                else
                {
                    this.IO.FormattedIO.PrintfAndFlush("POW MAX\n");
                }
                this.PollInstrumentErrors();
            }
        }

        #endregion

        #region Output remote sense

        /// <summary>
        /// Remote sensing on/off; LastValue simulation defaulting to true.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "True")]
        bool IDrateRenOutputRemoteSense.Enabled
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    bool result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (bool)cached : true;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("RSEN?\n");
                        this.IO.FormattedIO.Scanf<bool>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // The bool is written with %s, as for the output enable command.
                        this.IO.FormattedIO.PrintfAndFlush("RSEN %s\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Sense-lead resistance; LastValue simulation with 1500000 before any set.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "1500000")]
        double IDrateRenOutputRemoteSense.Resistance
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    double result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (double)cached : 1500000d;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("RSEN:RES?\n");
                        this.IO.FormattedIO.Scanf<double>("%f%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // Formatted with up to 15 significant digits, so 1500000 goes out as
                        // "RSEN:RES 1500000".
                        this.IO.FormattedIO.PrintfAndFlush("RSEN:RES %0.15g\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Asks the instrument to work out the sense resistance at the given test current; nothing
        /// is read back, and the outcome is read through CalculationStatus. In simulation only the
        /// error poll runs.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenOutputRemoteSense.CalculateResistance(double current)
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO.FormattedIO.PrintfAndFlush("RSEN:RES:CALC %0.15g\n", current);
                }
                this.PollInstrumentErrors();
            }
        }

        /// <summary>
        /// ConstantValue simulation, so a simulated calculation always reports Dormant even after
        /// CalculateResistance.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "Dormant")]
        RemoteSenseStatus IDrateRenOutputRemoteSense.CalculationStatus
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    RemoteSenseStatus result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = RemoteSenseStatus.Dormant;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("RSEN:RES:CALC?\n");
                        // The reply line is parsed into the status enum.
                        this.IO.FormattedIO.Scanf<RemoteSenseStatus>("%[^\n]%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        #endregion

        #region Questionable status

        /// <summary>
        /// Constant None in simulation; on hardware the integer reply is cast to the questionable
        /// flags.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        QuestionableStatusFlags IDrateRenStatusQuestionable.ConditionRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    QuestionableStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = QuestionableStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:COND?\n");
                        // Parsed as a 64-bit integer and cast, as with the other condition
                        // registers.
                        result = (QuestionableStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Questionable enable mask; LastValue simulation starting at 0.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "0")]
        short IDrateRenStatusQuestionable.EnableRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    short result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (short)cached : (short)0;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:ENAB?\n");
                        this.IO.FormattedIO.Scanf<short>("%d%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // Sent as a decimal integer.
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:ENAB %d\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Reading STAT:QUES? returns the event register; constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        QuestionableStatusFlags IDrateRenStatusQuestionable.EventRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    QuestionableStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = QuestionableStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES?\n");
                        result = (QuestionableStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its questionable-hardware interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenStatusQuestionableHardware IDrateRenStatusQuestionable.Hardware
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Returns this driver as its questionable-temperature interface.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty(SuppressPollInstrumentErrors = true)]
        IDrateRenStatusQuestionableTemperature IDrateRenStatusQuestionable.Temperature
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    return this;
                }
            }
        }

        /// <summary>
        /// Hardware enable mask under STAT:QUES:HARD; LastValue simulation starting at 0.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "0")]
        short IDrateRenStatusQuestionableHardware.EnableRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    short result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (short)cached : (short)0;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:HARD:ENAB?\n");
                        // Reads the mask as an integer and discards the rest of the line.
                        this.IO.FormattedIO.Scanf<short>("%d%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:HARD:ENAB %d\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Hardware condition bits; constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        HardwareStatusFlags IDrateRenStatusQuestionableHardware.ConditionRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    HardwareStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = HardwareStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:HARD:COND?\n");
                        // The integer reply maps bit for bit onto the hardware flags.
                        result = (HardwareStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Hardware event bits; constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        HardwareStatusFlags IDrateRenStatusQuestionableHardware.EventRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    HardwareStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = HardwareStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:HARD?\n");
                        result = (HardwareStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Temperature enable mask under STAT:QUES:TEMP; LastValue simulation starting at 0.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "0")]
        short IDrateRenStatusQuestionableTemperature.EnableRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    short result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (short)cached : (short)0;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:TEMP:ENAB?\n");
                        this.IO.FormattedIO.Scanf<short>("%d%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:TEMP:ENAB %d\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// Temperature condition bits; constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        TemperatureStatusFlags IDrateRenStatusQuestionableTemperature.ConditionRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    TemperatureStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = TemperatureStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:TEMP:COND?\n");
                        // The integer reply maps bit for bit onto the temperature flags.
                        result = (TemperatureStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Temperature event bits; constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        TemperatureStatusFlags IDrateRenStatusQuestionableTemperature.EventRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    TemperatureStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = TemperatureStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("STAT:QUES:TEMP?\n");
                        result = (TemperatureStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        #endregion

        #region Standard event and status byte

        /// <summary>
        /// Standard event enable mask via *ESE; LastValue simulation starting at 0.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "0")]
        short IDrateRenStatusStandardEvent.EnableRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    short result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        result = this.GetCacheValue(out cached) ? (short)cached : (short)0;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("*ESE?\n");
                        this.IO.FormattedIO.Scanf<short>("%d%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // The mask is sent as a decimal integer, so 0x3C goes out as "*ESE 60".
                        this.IO.FormattedIO.PrintfAndFlush("*ESE %d\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// *ESR? returns the standard event register, typed here as ServiceRequestStatusFlags;
        /// constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        ServiceRequestStatusFlags IDrateRenStatusStandardEvent.EventRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    ServiceRequestStatusFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = ServiceRequestStatusFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("*ESR?\n");
                        // The integer reply is cast to the flags enum bit for bit.
                        result = (ServiceRequestStatusFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Service request enable mask, one byte wide; LastValue simulation starting at 0.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.LastValue, new string[] { }, Default = "0")]
        byte IDrateRenStatusStatusByte.EnableRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    byte result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        object cached;
                        // Unboxed as byte, matching the byte the setter stores.
                        result = this.GetCacheValue(out cached) ? (byte)cached : (byte)0;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("*SRE?\n");
                        // Scanf parses into a byte, so the reply must fit 0 to 255.
                        this.IO.FormattedIO.Scanf<byte>("%d%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
            set
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        this.UpdateCacheValue(value);
                    }
                    else
                    {
                        // A mask of 0x30 is sent as "*SRE 48".
                        this.IO.FormattedIO.PrintfAndFlush("*SRE %d\n", value);
                    }
                    this.PollInstrumentErrors();
                }
            }
        }

        /// <summary>
        /// *STB? returns the status byte; constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        StatusByteFlags IDrateRenStatusStatusByte.EventRegister
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    StatusByteFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = StatusByteFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("*STB?\n");
                        result = (StatusByteFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        #endregion

        #region System errors

        /// <summary>
        /// Error condition bits from SYST:ERR:COND?; constant None in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "None")]
        ErrorConditionFlags IDrateRenSystemErrors.Condition
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    ErrorConditionFlags result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = ErrorConditionFlags.None;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("SYST:ERR:COND?\n");
                        // Parsed as a 64-bit integer and cast to the error flags.
                        result = (ErrorConditionFlags)this.IO.FormattedIO.ReadLineInt64();
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Number of queued errors; constant 0 in simulation.
        /// </summary>
        [MindWorks.Nimbus.DriverProperty]
        [MindWorks.Nimbus.Simulation(MindWorks.Nimbus.SimulationMode.ConstantValue, new string[] { }, Default = "0")]
        int IDrateRenSystemErrors.ErrorCount
        {
            get
            {
                using (this.AcquireLock())
                {
                    this.CheckDisposed();
                    int result;
                    if (this.Session.InitOptions.SimulationEnabled)
                    {
                        result = 0;
                    }
                    else
                    {
                        this.IO.FormattedIO.PrintfAndFlush("SYST:ERR:COUN?\n");
                        // Reads the count as an integer, discarding the rest of the line.
                        this.IO.FormattedIO.Scanf<int>("%d%*t", out result);
                    }
                    this.PollInstrumentErrors();
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns one raw error line, such as the code and quoted message, without parsing; in
        /// simulation the fixed no-error entry is returned.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        string IDrateRenSystemErrors.GetNextError()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                string result;
                if (this.Session.InitOptions.SimulationEnabled)
                {
                    // The simulated reply keeps the same code-comma-quoted-text shape as a real
                    // one, so callers parse both alike.
                    result = "0,\"No error\"";
                }
                else
                {
                    this.IO.FormattedIO.PrintfAndFlush("SYST:ERR?\n");
                    // Takes the whole line as text; the caller splits code from message.
                    this.IO.FormattedIO.Scanf<string>("%[^\n]%*t", out result);
                }
                this.PollInstrumentErrors();
                return result;
            }
        }

        /// <summary>
        /// Empties the error queue on hardware; in simulation only the error poll runs.
        /// </summary>
        [MindWorks.Nimbus.DriverMethod]
        void IDrateRenSystemErrors.Clear()
        {
            using (this.AcquireLock())
            {
                this.CheckDisposed();
                if (!this.Session.InitOptions.SimulationEnabled)
                {
                    this.IO.FormattedIO.PrintfAndFlush("SYST:ERR:CLE\n");
                }
                this.PollInstrumentErrors();
            }
        }

        #endregion
    } /// EndClass.
} /// EndNameSpace
