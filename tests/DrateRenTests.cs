/*
 * Tests the DrateRen driver both against the Supply instrument, served on a loopback TCP port or a
 * pseudo-terminal pair, and against simulated sessions opened on "SIM". Each real test starts its
 * own Supply with a 10 Ω load, so every expected reading follows from Ohm's law and the supply's
 * ratings: for example, 12 V gives 1.2 A. Supplies and drivers opened through StartSupply and Open
 * go into one list, which is disposed in reverse order when xUnit disposes the class after each
 * test. Simulated sessions and directly constructed drivers are closed by using instead. Two tests
 * play the instrument themselves, through a raw TcpListener or through socat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DralaFen.DrateRen;
using Ivi.DCPwr;
using Ivi.Driver;
using SupplyStandIn;
using Xunit;

public sealed class DrateRenTests : IDisposable
{
    /// <summary>
    /// Opens a simulated Bench session. The model is required even in simulation, as the model
    /// check test expects an error without it. It also fixes the simulated maxima: 30 V, 20 A and
    /// 600 W.
    /// </summary>
    private const string Simulated = "Simulate=true, DriverSetup=Model=Bench 30-20 XR";
    private readonly List<IDisposable> started = new List<IDisposable>();

    /// <summary>
    /// Walking the list backwards disposes each driver before the supply it was added after, so a
    /// driver closes its session while its supply still listens.
    /// </summary>
    public void Dispose()
    {
        for (int i = this.started.Count - 1; i >= 0; i--)
        {
            this.started[i].Dispose();
        }
    }

    /// <summary>
    /// Each call builds a fresh supply with a 10 Ω load on a free loopback port, so tests never
    /// share instrument state. The result is the socket resource string the driver opens.
    /// </summary>
    private string StartSupply(string model = "Bench 30-20 XR", int hardware = 0, int temperature = 0)
    {
        var supply = new Supply(model, 10, hardware, temperature);
        this.started.Add(supply);
        return string.Format("TCPIP0::127.0.0.1::{0}::SOCKET", supply.ListenTcp(0));
    }

    /// <summary>
    /// The two true arguments request the identity check and the reset, as the first test shows: a
    /// value set with both false survives, while a session opened with both true reads 0.
    /// </summary>
    private DrateRen Open(string options = "", int hardware = 0, int temperature = 0)
    {
        var driver = new DrateRen(this.StartSupply("Bench 30-20 XR", hardware, temperature), true, true, options);
        this.started.Add(driver);
        return driver;
    }

    /// <summary>
    /// Not added to started, so callers close it with using. Identity query and reset are both off.
    /// </summary>
    private static DrateRen OpenSimulated() => new DrateRen("SIM", false, false, Simulated);

    [Fact]
    public void ConstructorsParseOptionsResetAndRateTheModel()
    {
        // For Rack 80-40 XR the supply parses 80 V and 40 A from the model name, and any model not
        // starting with Bench gets 1500 W.
        string resource = this.StartSupply("Rack 80-40 XR");
        using (var setter = new DrateRen(resource, false, false))
        {
            // Opened without reset, so the 50 V stays in the supply until the next session resets
            // it.
            setter.Output.Voltage.Level = 50;
        }
        using (var instrument = new DrateRen(resource, true, true))
        {
            // Reset zeroes VOLT in the supply, so 0 proves the constructor's reset reached it.
            Assert.Equal(0, instrument.Output.Voltage.Level);
            // Power bounds the limit below the current rating: 1500 W / 40 V = 37.5 A, under the
            // 40 A rating.
            Assert.Equal(37.5, ((IIviDCPwr)instrument).Outputs["Output1"].QueryCurrentLimitMax(40));
        }
        // The lower-case 'bench' is accepted, and Cache=false is parsed alongside Simulate.
        using var simulated = new DrateRen("SIM", false, false, "Simulate=true, Cache=false, DriverSetup=Model=bench 30-20 XR");
        Assert.True(simulated.DriverOperation.Simulate);
        Assert.False(simulated.DriverOperation.Cache);
        IIviDCPwrOutput output = ((IIviDCPwr)simulated).Outputs["Output1"];
        // With 600 W, a 60 V level gives 600 / 60 = 10 A. At 10 V, 600 / 10 = 60 A exceeds the 20
        // A rating, so 20 wins.
        Assert.Equal(10, output.QueryCurrentLimitMax(60));
        Assert.Equal(20, output.QueryCurrentLimitMax(10));
    }

    [Fact]
    public async Task ModelCheckRejectsMissingAndInvalidModels()
    {
        // The key is matched without regard to case: on the next line 'model' is found, but Tower
        // is not a supported family.
        Assert.Contains("'Model' is missing", Assert.Throws<ArgumentException>(() => new DrateRen("SIM", false, false, "Simulate=true")).Message);
        var invalid = Assert.Throws<ArgumentException>(() => new DrateRen("SIM", false, false, "Simulate=true, DriverSetup=model=Tower 30-20 XR"));
        Assert.Contains("'Tower 30-20 XR' is not valid for the option 'model'", invalid.Message);
        // With the identity query on, the same bad model fails as an identity-query error rather
        // than an option error, both in simulation and against a supply that reports Tower.
        Assert.Contains("Identity query", Assert.Throws<InvalidOperationException>(() => new DrateRen("SIM", true, false, "Simulate=true, DriverSetup=Model=Tower 30-20 XR")).Message);
        Assert.Contains("Identity query", Assert.Throws<InvalidOperationException>(() => new DrateRen(this.StartSupply("Tower 30-20 XR"), true, false)).Message);

        // A rejected instrument gets its connection back: the failed open closes the session it opened.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The constructor blocks waiting for the identity reply, so it runs on a task while this
        // thread answers on the raw socket.
        Task<DrateRen> open = Task.Run(() => new DrateRen(string.Format("TCPIP0::127.0.0.1::{0}::SOCKET", ((IPEndPoint)listener.LocalEndpoint).Port), true, false));
        using TcpClient instrument = listener.AcceptTcpClient();
        // Only the first connection is accepted; the listener is stopped so that no later one is.
        listener.Stop();
        var reader = new StreamReader(instrument.GetStream(), Encoding.ASCII);
        // The identity query must be the first line the driver sends.
        Assert.Equal("*IDN?", reader.ReadLine());
        // The reply is a four-field identity whose model is not supported, so the failure comes
        // from the model check.
        instrument.GetStream().Write(Encoding.ASCII.GetBytes("DralaFen,Tower 30-20 XR,SN0001,1.0\n"));
        Assert.Contains("Identity query", (await Assert.ThrowsAsync<InvalidOperationException>(() => open)).Message);
        // ReadLine returns null only at end of stream, meaning the driver closed its side. A
        // connection left open would instead time out after 2 s and throw.
        instrument.ReceiveTimeout = 2000;
        Assert.Null(reader.ReadLine());
    }

    [Fact]
    public void OpensOverTcpipAndReadsTheIdentity()
    {
        // The supply answers *IDN? with manufacturer, model, serial and firmware; the expected
        // values are fields one, two and four.
        IIviDriverIdentity identity = this.Open().Identity;
        Assert.Equal(("DralaFen", "Bench 30-20 XR", "1.0"), (identity.InstrumentManufacturer, identity.InstrumentModel, identity.InstrumentFirmwareRevision));
    }

    [Fact]
    public void OpensOverASerialLine()
    {
        // socat joins two pseudo-terminals, raw and without echo, and links them under these two
        // names: one end for the driver, one for the supply.
        string folder = Directory.CreateTempSubdirectory().FullName;
        string driverEnd = Path.Combine(folder, "driver"), supplyEnd = Path.Combine(folder, "supply");
        using Process socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", driverEnd, supplyEnd));
        try
        {
            // socat creates the links after it starts, so the test waits up to 5 s for both before
            // opening either end.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(driverEnd) && File.Exists(supplyEnd), 5000));
            // A Rack model lets 48.5 V fit within the 80 V rating; on a 30 V Bench the supply
            // would reject it as out of range.
            var supply = new Supply("Rack 80-40 XR");
            this.started.Add(supply);
            supply.ServeSerial(supplyEnd);
            // ASRL plus the device path names the serial resource. The identity query is on, so
            // opening succeeds only once the supply answers over the line.
            using var driver = new DrateRen("ASRL" + driverEnd + "::INSTR", true, false);
            Assert.Equal("Rack 80-40 XR", driver.Identity.InstrumentModel);
            driver.Output.Voltage.Level = 48.5;
            Assert.Equal(48.5, driver.Output.Voltage.Level);
        }
        finally
        {
            // socat runs until it is killed, so it is stopped even when an assertion fails.
            socat.Kill();
        }
    }

    [Fact]
    public void SessionsSharingAnAccessKeyShareOneLock()
    {
        // AppDomain locks keyed by access string: first and second share bench-A, while other uses
        // bench-B.
        using var first = new DrateRen("SIM", false, false, LockType.AppDomain, "bench-A", Simulated);
        using var second = new DrateRen("SIM", false, false, LockType.AppDomain, "bench-A", Simulated);
        using var other = new DrateRen("SIM", false, false, LockType.AppDomain, "bench-B", Simulated);
        using (first.Utility.Lock())
        {
            first.Output.Enabled = true;
            // The attempts run on other threads so that they do not come from the thread holding
            // first's lock. second waits 50 ms for bench-A and times out.
            Assert.IsType<TimeoutException>(OnAnotherThread(() => second.Utility.Lock(PrecisionTimeSpan.FromMilliseconds(50))));
            // Null means other took and released bench-B without an exception, so a different key
            // does not contend.
            Assert.Null(OnAnotherThread(() => other.Utility.Lock(PrecisionTimeSpan.FromMilliseconds(50)).Dispose()));
        }
        // Once first's lock is disposed, bench-A is free for second.
        Assert.Null(OnAnotherThread(() => second.Utility.Lock(PrecisionTimeSpan.FromMilliseconds(50)).Dispose()));
    }

    /// <summary>
    /// Returns whatever the action threw, or null. Join completes the thread before caught is read
    /// here, so its write is seen.
    /// </summary>
    private static Exception OnAnotherThread(Action action)
    {
        Exception caught = null;
        var thread = new Thread(() =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                caught = e;
            }
        });
        thread.Start();
        thread.Join();
        return caught;
    }

    [Fact]
    public void IdentityComesFromTheSessionAndTheDriverAssembly()
    {
        using var driver = OpenSimulated();
        IIviDriverIdentity identity = driver.Identity;
        // A simulated session reports the model from its options and 'Simulated' as its firmware.
        Assert.Equal(("DralaFen", "Bench 30-20 XR", "Simulated"), (identity.InstrumentManufacturer, identity.InstrumentModel, identity.InstrumentFirmwareRevision));
        // These values do not depend on an instrument, so they hold in simulation; the
        // specification version is 3.0.
        Assert.Equal(("DrateRen", "DralaFen", "1.0.0", 3, 0), (identity.Identifier, identity.Vendor, identity.Revision, identity.SpecificationMajorVersion, identity.SpecificationMinorVersion));
        Assert.Contains("DralaFen DC power supply", identity.Description);
        // Supported models are listed as families, not as full model names.
        Assert.Equal(new[] { "Bench", "Rack" }, identity.GetSupportedInstrumentModels());
        Assert.Equal(new[] { "IviDCPwrBase", "IviDCPwrMeasurement" }, identity.GetGroupCapabilities());
    }

    [Fact]
    public void DriverOperationKeepsOptionsAndSimulation()
    {
        using var driver = OpenSimulated();
        IIviDriverOperation operation = driver.DriverOperation;
        // DriverSetup keeps only the text after 'DriverSetup='. The logical name is empty because
        // the session was opened by resource.
        Assert.Equal(("", "SIM", "Model=Bench 30-20 XR"), (operation.LogicalName, operation.IOResourceDescriptor, operation.DriverSetup));
        // With none of these named in the options, Cache and RangeCheck read on and
        // QueryInstrumentStatus reads off.
        Assert.Equal((true, true, false), (operation.Cache, operation.RangeCheck, operation.QueryInstrumentStatus));
        operation.Cache = false;
        operation.RangeCheck = false;
        operation.QueryInstrumentStatus = true;
        Assert.Equal((false, false, true), (operation.Cache, operation.RangeCheck, operation.QueryInstrumentStatus));
        // A session opened in simulation cannot leave it.
        Assert.Throws<InvalidOperationException>(() => operation.Simulate = false);
        EventHandler<WarningEventArgs> warning = (sender, e) => { };
        EventHandler<CoercionEventArgs> coercion = (sender, e) => { };
        EventHandler<InterchangeCheckWarningEventArgs> interchange = (sender, e) => { };
        // Adding and removing the handlers need only not throw.
        operation.Warning += warning;
        operation.Coercion += coercion;
        operation.InterchangeCheckWarning += interchange;
        operation.Warning -= warning;
        operation.Coercion -= coercion;
        operation.InterchangeCheckWarning -= interchange;
        driver.Output.Voltage.Level = 12;
        // Invalidating drops the 12 V, so the simulated read gives the 25 V default seen in the
        // simulation test.
        operation.InvalidateAllAttributes();
        operation.ResetInterchangeCheck();
        Assert.Equal(25, driver.Output.Voltage.Level);

        DrateRen instrument = this.Open();
        instrument.Output.Voltage.Level = 12;
        // Simulation can be switched on for a real session. Reads then give the simulated 25 V,
        // and switching back reads the supply's 12 V again.
        instrument.DriverOperation.Simulate = true;
        Assert.Equal(25, instrument.Output.Voltage.Level);
        instrument.DriverOperation.Simulate = false;
        Assert.Equal(12, instrument.Output.Voltage.Level);
    }

    [Fact]
    public void UtilityResetsTestsQueriesErrorsLocksAndCloses()
    {
        DrateRen driver = this.Open();
        driver.Output.Voltage.Level = 12;
        // Both resets zero VOLT in the supply, so the fall from 12 V to 0 shows each one reached
        // the instrument.
        driver.Utility.Reset();
        Assert.Equal(0, driver.Output.Voltage.Level);
        driver.Output.Voltage.Level = 12;
        driver.Utility.ResetWithDefaults();
        Assert.Equal(0, driver.Output.Voltage.Level);
        // Each SelfTest call queries again. The expected message differs from the 'Selftest
        // passed' text the supply stores.
        Assert.Equal((0, "Self test passed"), (driver.Utility.SelfTest().Code, driver.Utility.SelfTest().Message));
        // 99 V is past the Bench's 30 V, so the supply queues -222. With QueryInstrumentStatus
        // off, the set itself does not throw.
        driver.Output.Voltage.Level = 99;
        ErrorQueryResult error = driver.Utility.ErrorQuery();
        Assert.Equal((-222, "Data out of range"), (error.Code, error.Message));
        // ErrorQuery took the only queued error, so the next call gives code 0.
        Assert.Equal(0, driver.Utility.ErrorQuery().Code);
        driver.Utility.Disable();
        // Nothing else holds the lock, so a 10 ms timeout is enough.
        using (driver.Utility.Lock(PrecisionTimeSpan.FromMilliseconds(10)))
        {
            driver.Output.Enabled = true;
        }
        driver.Close();
        Assert.Throws<ObjectDisposedException>(() => driver.Output);
        Assert.Throws<ObjectDisposedException>(() => driver.Close());
    }

    [Fact]
    public void OutputEnabledAndAutoStart()
    {
        IDrateRenOutput output = this.Open().Output;
        // Both are switches in the supply, OUTP and OUTP:AUTO, and read back as 1.
        output.Enabled = true;
        output.AutoStartEnabled = true;
        Assert.Equal((true, true), (output.Enabled, output.AutoStartEnabled));
        output.Enabled = false;
        Assert.False(output.Enabled);
    }

    [Fact]
    public void OutputVoltageLevelsAndMeasurement()
    {
        IDrateRenOutput output = this.Open().Output;
        output.Voltage.Level = 12;
        output.Voltage.OverProtectionLevel = 28;
        output.Current.Level = 2;
        // With a 10 Ω load, 12 V draws 1.2 A, under the 2 A limit, so the output stays in constant
        // voltage and measures 12. Nothing trips: 12 < 28 V, 1.2 A < 20 A and 14.4 W < 600 W.
        output.Enabled = true;
        Assert.Equal((12d, 28d, 12d), (output.Voltage.Level, output.Voltage.OverProtectionLevel, output.Voltage.Measure()));
        // MAX is the Bench's 30 V. With the output on, 30 V would draw 3 A, so the supply limits
        // to 2 A at 20 V, still under the 28 V protection.
        output.Voltage.SetMaxLevel();
        Assert.Equal(30, output.Voltage.Level);
        output.Voltage.SetMinLevel();
        Assert.Equal(0, output.Voltage.Level);
    }

    [Fact]
    public void OutputCurrentLevelsAndMeasurement()
    {
        IDrateRenOutput output = this.Open().Output;
        output.Voltage.Level = 30;
        output.Current.Level = 1.5;
        output.Current.OverProtectionLevel = 4;
        // 30 V into 10 Ω would draw 3 A, past the 1.5 A limit. The output therefore runs in
        // constant current, measuring 1.5 A at 15 V, under the 4 A protection.
        output.Enabled = true;
        Assert.Equal((1.5, 4d, 1.5), (output.Current.Level, output.Current.OverProtectionLevel, output.Current.Measure()));
        // MAX is the Bench's 20 A rating.
        output.Current.SetMaxLevel();
        Assert.Equal(20, output.Current.Level);
        output.Current.SetMinLevel();
        Assert.Equal(0, output.Current.Level);
    }

    [Fact]
    public void OutputPowerLevels()
    {
        IDrateRenOutputPower power = this.Open().Output.Power;
        // The output stays off, so these levels cannot trip anything. 550 W is under the Bench's
        // 600 W, which SetMaxLevel later gives.
        power.Level = 300;
        power.OverProtectionLevel = 550;
        Assert.Equal((300d, 550d), (power.Level, power.OverProtectionLevel));
        power.SetMaxLevel();
        Assert.Equal(600, power.Level);
        power.SetMinLevel();
        Assert.Equal(0, power.Level);
    }

    [Fact]
    public void RemoteSenseCalculatesTheResistance()
    {
        IDrateRenOutputRemoteSense sense = this.Open().Output.RemoteSense;
        sense.Enabled = true;
        sense.Resistance = 0.5;
        // The status reads Dormant because Open reset the supply.
        Assert.Equal((true, 0.5, RemoteSenseStatus.Dormant), (sense.Enabled, sense.Resistance, sense.CalculationStatus));
        sense.CalculateResistance(2);
        // The two identical reads differ on purpose. Each status query advances the supply one
        // step, from pending to calculating and then to complete, and the second step stores the
        // result.
        Assert.Equal(RemoteSenseStatus.Calculating, sense.CalculationStatus);
        Assert.Equal(RemoteSenseStatus.Complete, sense.CalculationStatus);
        // 2 A × 10 Ω = 20 V, unchanged by the default calibration, divided by 2 A gives 10 Ω,
        // which replaces the 0.5 set above.
        Assert.Equal(10, sense.Resistance);
    }

    [Fact]
    public void CalibrationCorrectsLaterReadings()
    {
        DrateRen driver = this.Open();
        // Pairs (0, 0) and (10, 10.5) make the supply scale voltage by 10.5 / 10 = 1.05; the
        // current pairs (0, 0) and (1, 2) double current.
        driver.Calibration.ConfigureVoltage(0, 0, 10, 10.5);
        driver.Calibration.ConfigureCurrent(0, 0, 1, 2);
        driver.Output.Voltage.Level = 10;
        driver.Output.Current.Level = 5;
        // 10 V into 10 Ω is 1 A, under the 5 A limit. Raw readings of 10 V and 1 A are corrected
        // to 10.5 V and 2 A, and the 21 W trips nothing.
        driver.Output.Enabled = true;
        Assert.Equal((10.5, 2d), (driver.Output.Voltage.Measure(), driver.Output.Current.Measure()));
    }

    [Fact]
    public void StatusRegistersReadConditionsEventsAndEnables()
    {
        // Nonzero hardware and temperature conditions make the supply add the summary bits 0x200
        // and 0x10 to the questionable condition.
        DrateRen driver = this.Open(hardware: 0x4, temperature: 0x2);
        IDrateRenStatus status = driver.Status;
        status.Operation.EnableRegister = 0x100;
        status.Questionable.EnableRegister = 0x201;
        status.Questionable.Hardware.EnableRegister = 0x4;
        status.Questionable.Temperature.EnableRegister = 0x2;
        status.StandardEvent.EnableRegister = 0x1;
        status.StatusByte.EnableRegister = 0x20;
        Assert.Equal((0x100, 0x201, 0x4, 0x2, 0x1, 0x20), ((int)status.Operation.EnableRegister, (int)status.Questionable.EnableRegister,
            (int)status.Questionable.Hardware.EnableRegister, (int)status.Questionable.Temperature.EnableRegister, (int)status.StandardEvent.EnableRegister, (int)status.StatusByte.EnableRegister));
        driver.Output.Voltage.Level = 5;
        driver.Output.Current.Level = 1;
        // 0.5 A stays under the 1 A limit, so the condition is output on (0x100) plus constant
        // voltage (0x200). The supply ORs the condition into the event register before each
        // command, so the event reads the same.
        driver.Output.Enabled = true;
        Assert.Equal(OperationStatusFlags.OutputActivated | OperationStatusFlags.ConstantVoltageMode, status.Operation.ConditionRegister);
        Assert.Equal(OperationStatusFlags.OutputActivated | OperationStatusFlags.ConstantVoltageMode, status.Operation.EventRegister);
        // 4 V protection is below the 5 V output. The update run before the next command trips it,
        // setting bit 0x1 and switching the output off.
        driver.Output.Voltage.OverProtectionLevel = 4;
        var questionable = QuestionableStatusFlags.OverVoltage | QuestionableStatusFlags.SummaryOfHardware | QuestionableStatusFlags.SummaryOfTemperature;
        // Trip bit 0x1 plus the two summary bits gives 0x211. The event re-latches after each read
        // because the condition persists.
        Assert.Equal((questionable, questionable), (status.Questionable.ConditionRegister, status.Questionable.EventRegister));
        Assert.Equal(((HardwareStatusFlags)0x4, (HardwareStatusFlags)0x4), (status.Questionable.Hardware.ConditionRegister, status.Questionable.Hardware.EventRegister));
        var temperature = TemperatureStatusFlags.PrimaryBoardOverTemperature;
        Assert.Equal((temperature, temperature), (status.Questionable.Temperature.ConditionRegister, status.Questionable.Temperature.EventRegister));
        // Sets operation-complete, bit 0x1 of the supply's event status register.
        status.SetOperationComplete();
        // The questionable event 0x211 & enable 0x201 gives 0x08. The event status 0x1 & 0x1 gives
        // 0x20. The operation event, latched as 0x300 before the trip, & 0x100 gives 0x80. Since
        // 0x20 is enabled in the status byte, summary bit 0x40 is added. No error is queued, so
        // 0x04 stays clear.
        Assert.Equal(StatusByteFlags.QuestionableStatus | StatusByteFlags.StandardEventStatus | StatusByteFlags.Summary | StatusByteFlags.OperationStatus, status.StatusByte.EventRegister);
        // Reading the event status register returns 0x1 and clears it, so this read must follow
        // the status byte, whose 0x20 depends on it.
        Assert.Equal(ServiceRequestStatusFlags.Reserved1, status.StandardEvent.EventRegister);
        status.SetOperationComplete();
        // Clear zeroes the event registers, including the second operation-complete bit.
        status.Clear();
        Assert.Equal(ServiceRequestStatusFlags.None, status.StandardEvent.EventRegister);
        // Preset zeroes the four status enables, but not the event status or service request
        // enables.
        status.Preset();
        Assert.Equal((0, 0), ((int)status.Operation.EnableRegister, (int)status.Questionable.EnableRegister));
    }

    [Fact]
    public void SystemSettingsReadBack()
    {
        DrateRen driver = this.Open();
        IDrateRenSystem system = driver.System;
        // The supply stores each choice and scaling level and returns it as set; scaling accepts
        // only 3, 5 or 10.
        system.AnalogOutputMode = AnalogOutputMode.Enabled;
        system.ControlSource = ControlSource.Local;
        system.AnalogVoltageScalingLevel = AnalogScalingLevel.Volt10;
        system.AnalogCurrentScalingLevel = AnalogScalingLevel.Volt5;
        Assert.Equal((AnalogOutputMode.Enabled, ControlSource.Local, AnalogScalingLevel.Volt10, AnalogScalingLevel.Volt5),
            (system.AnalogOutputMode, system.ControlSource, system.AnalogVoltageScalingLevel, system.AnalogCurrentScalingLevel));
        Assert.Equal(("(DCPSUPPLY WITH MEASURE)", "1999.0"), (system.Capabilities, system.ScpiVersion));
        // The self-test stores 'Selftest passed' in the supply, where LastSelfTestResult reads it;
        // clearing empties it.
        driver.Utility.SelfTest();
        Assert.Equal("Selftest passed", system.LastSelfTestResult);
        system.ClearSelfTestResults();
        Assert.Equal("", system.LastSelfTestResult);
        // SaveState is accepted without queuing an error.
        system.SaveState();
        Assert.Equal(0, system.Errors.ErrorCount);
    }

    [Fact]
    public void SystemErrorsWalkAndClearTheQueue()
    {
        DrateRen driver = this.Open();
        // 99 V and 99 A both exceed the Bench ratings of 30 V and 20 A, which queues two -222
        // errors.
        driver.Output.Voltage.Level = 99;
        driver.Output.Current.Level = 99;
        IDrateRenSystemErrors errors = driver.System.Errors;
        // The condition has one bit per error class: -222 gives 222 / 100 - 1 = 1, so the bit is 1
        // << 1 = 0x2.
        Assert.Equal((2, (ErrorConditionFlags)0x2), (errors.ErrorCount, errors.Condition));
        Assert.Equal("-222,\"Data out of range\"", errors.GetNextError());
        // Clear also removes the error still queued.
        errors.Clear();
        Assert.Equal((0, "0,\"No error\""), (errors.ErrorCount, errors.GetNextError()));
    }

    [Fact]
    public void DirectIoReachesTheInstrument()
    {
        IDrateRenSystem system = this.Open().System;
        // The timeout keeps whole milliseconds, so 1500.9 reads back as 1500.
        system.IOTimeout = PrecisionTimeSpan.FromMilliseconds(1500.9);
        Assert.Equal(1500, system.IOTimeout.TotalMilliseconds);
        system.IOTimeout = PrecisionTimeSpan.FromMilliseconds(100);
        // The supply sends nothing unasked, so with no query pending the read waits 100 ms and
        // times out.
        Assert.Throws<TimeoutException>(() => system.ReadString());
        // Two commands go in one write. The set gets no reply, and the query answers 7.25 in G15
        // form.
        system.DirectIO.PrintfAndFlush("VOLT %0.15g\nVOLT?\n", 7.25);
        // %f reads the number and %*t discards the rest through the termination.
        system.DirectIO.Scanf<double>("%f%*t", out double level);
        Assert.Equal(7.25, level);
        system.WriteString("SYST:VERS?\nSYST:CAP?\n");
        Thread.Sleep(200); // both replies have arrived: only the line-feed termination splits them
        Assert.Equal(("1999.0\n", "(DCPSUPPLY WITH MEASURE)\n"), (system.ReadString(), system.ReadString()));
        // Raw bytes need their own line feed.
        system.WriteBytes(Encoding.ASCII.GetBytes("*IDN?\n"));
        Assert.StartsWith("DralaFen,Bench 30-20 XR,", Encoding.ASCII.GetString(system.ReadBytes()));
        Assert.Throws<ArgumentNullException>(() => system.WriteBytes(null));
        Assert.Throws<ArgumentNullException>(() => system.WriteString(null));
    }

    [Fact]
    public void InstrumentErrorsAreRaisedWhenQueryInstrumentStatusIsOn()
    {
        // The option string turns on QueryInstrumentStatus, so instrument errors surface as
        // exceptions.
        DrateRen driver = this.Open("QueryInstrumentStatus=true");
        driver.Output.Voltage.Level = 12;
        // 99 V exceeds the 30 V rating. The supply queues -222, and the exception message carries
        // that code.
        Assert.Contains("-222", Assert.Throws<InvalidOperationException>(() => driver.Output.Voltage.Level = 99).Message);
        // The supply kept 12 V because it threw before storing; the expected 12 shows the rejected
        // 99 is not reported as the level either.
        Assert.Equal(12, driver.Output.Voltage.Level);
    }

    [Fact]
    public void IviDCPwrOutputsReachTheOutputAndTriggerIsNotSupported()
    {
        IIviDCPwr driver = this.Open();
        // The driver exposes exactly one output, and the name indexer returns that same object.
        IIviDCPwrOutput output = Assert.Single(driver.Outputs);
        Assert.Equal((1, "Output1"), (driver.Outputs.Count, output.Name));
        Assert.Same(output, driver.Outputs["Output1"]);
        output.VoltageLevel = 12;
        output.CurrentLimit = 2;
        output.OVPLimit = 20;
        output.Enabled = true;
        Assert.Equal((12d, 2d, 20d, true), (output.VoltageLevel, output.CurrentLimit, output.OVPLimit, output.Enabled));
        // 12 V into 10 Ω draws 1.2 A, under the 2 A limit, so the output is in constant voltage.
        Assert.Equal((12d, 1.2), (output.Measure(MeasurementType.Voltage), output.Measure(MeasurementType.Current)));
        // 600 W over a 30 A current gives 20 V.
        Assert.Equal(20, output.QueryVoltageLevelMax(30));
        Assert.Contains("Output2", Assert.Throws<ArgumentException>(() => driver.Outputs["Output2"]).Message);
        Assert.Throws<NotSupportedException>(() => driver.Trigger.Abort());
        Assert.Throws<NotSupportedException>(() => driver.Trigger.Initiate());
        Assert.Throws<NotSupportedException>(() => driver.Trigger.SendSoftwareTrigger());
    }

    [Fact]
    public void SimulationKeepsEachPropertysLastValueApartAndAnswersConstants()
    {
        using var driver = OpenSimulated();
        IDrateRenOutput output = driver.Output;
        // These are the values a simulated session reports before anything is set.
        Assert.Equal((25d, 35d, 3.5, 5.5, 300d, 500d), (output.Voltage.Level, output.Voltage.OverProtectionLevel, output.Current.Level,
            output.Current.OverProtectionLevel, output.Power.Level, output.Power.OverProtectionLevel));
        output.Voltage.Level = 12;
        output.Current.Level = 2;
        output.Power.Level = 100;
        output.Voltage.OverProtectionLevel = 20;
        output.Enabled = true;
        // Each set property returns its own last value, while the unset ones keep their defaults
        // of 5.5 A and 500 W.
        Assert.Equal((12d, 2d, 100d, 20d, 5.5, 500d), (output.Voltage.Level, output.Current.Level, output.Power.Level,
            output.Voltage.OverProtectionLevel, output.Current.OverProtectionLevel, output.Power.OverProtectionLevel));
        // AutoStart reads false and RemoteSense reads true, though neither was set.
        Assert.Equal((true, false, true), (output.Enabled, output.AutoStartEnabled, output.RemoteSense.Enabled));
        output.Voltage.SetMaxLevel();
        output.Power.SetMaxLevel();
        output.Current.SetMaxLevel();
        // The maxima follow the Bench ratings of 30 V, 20 A and 600 W; the Rack session below gets
        // 1500 W.
        Assert.Equal((30d, 20d, 600d), (output.Voltage.Level, output.Current.Level, output.Power.Level));
        using (var rack = new DrateRen("SIM", false, false, "Simulate=true, DriverSetup=Model=Rack 80-40 XR"))
        {
            rack.Output.Power.SetMaxLevel();
            Assert.Equal(1500, rack.Output.Power.Level);
        }
        output.Voltage.SetMinLevel();
        output.Current.SetMinLevel();
        output.Power.SetMinLevel();
        Assert.Equal((0d, 0d, 0d, 0d, 0d), (output.Voltage.Level, output.Current.Level, output.Power.Level, output.Voltage.Measure(), output.Current.Measure()));
        output.RemoteSense.CalculateResistance(2);
        // Simulation answers 1500000 Ω and stays Dormant, where the supply would compute 20 V / 2
        // A = 10 Ω.
        Assert.Equal((1500000d, RemoteSenseStatus.Dormant), (output.RemoteSense.Resistance, output.RemoteSense.CalculationStatus));

        IDrateRenSystem system = driver.System;
        Assert.Equal((AnalogOutputMode.Disabled, ControlSource.Remote, AnalogScalingLevel.Volt3, AnalogScalingLevel.Volt3),
            (system.AnalogOutputMode, system.ControlSource, system.AnalogVoltageScalingLevel, system.AnalogCurrentScalingLevel));
        system.AnalogVoltageScalingLevel = AnalogScalingLevel.Volt10;
        // Setting the voltage scaling leaves the current scaling at its default.
        Assert.Equal((AnalogScalingLevel.Volt10, AnalogScalingLevel.Volt3), (system.AnalogVoltageScalingLevel, system.AnalogCurrentScalingLevel));
        // LastSelfTestResult reads 'Selftest passed' though no self-test ran in this session.
        Assert.Equal(("(DCPSUPPLY WITH MEASURE)", "1999.0", "Selftest passed"), (system.Capabilities, system.ScpiVersion, system.LastSelfTestResult));
        Assert.Equal((0, ErrorConditionFlags.None, "0,\"No error\""), (system.Errors.ErrorCount, system.Errors.Condition, system.Errors.GetNextError()));

        IDrateRenStatus status = driver.Status;
        status.Operation.EnableRegister = 0x100;
        status.StatusByte.EnableRegister = 0x20;
        Assert.Equal((0x100, 0, 0x20), ((int)status.Operation.EnableRegister, (int)status.Questionable.EnableRegister, (int)status.StatusByte.EnableRegister));
        // Conditions and events stay None, even with the output enabled and the operation enable
        // set.
        Assert.Equal((OperationStatusFlags.None, QuestionableStatusFlags.None, TemperatureStatusFlags.None, StatusByteFlags.None),
            (status.Operation.ConditionRegister, status.Questionable.EventRegister, status.Questionable.Temperature.ConditionRegister, status.StatusByte.EventRegister));
        Assert.Equal((0, "Self test passed", 0, "No error"), (driver.Utility.SelfTest().Code, driver.Utility.SelfTest().Message,
            driver.Utility.ErrorQuery().Code, driver.Utility.ErrorQuery().Message));
        driver.Utility.Reset();
        // Reset restores the 25 V default, turns the output off and clears the operation enable
        // set above.
        Assert.Equal((25d, false, 0), (output.Voltage.Level, output.Enabled, (int)status.Operation.EnableRegister));
    }

    [Fact]
    public void DirectIoIsUnavailableInSimulationAndNullBuffersAreRejectedFirst()
    {
        using var driver = OpenSimulated();
        IDrateRenSystem system = driver.System;
        // The message names the member that was read.
        Assert.Contains("IOTimeout", Assert.Throws<InvalidOperationException>(() => system.IOTimeout).Message);
        Assert.Throws<InvalidOperationException>(() => system.IOTimeout = PrecisionTimeSpan.FromMilliseconds(100));
        Assert.Throws<InvalidOperationException>(() => system.DirectIO);
        Assert.Throws<InvalidOperationException>(() => system.ReadBytes());
        Assert.Throws<InvalidOperationException>(() => system.ReadString());
        Assert.Throws<InvalidOperationException>(() => system.WriteBytes(new byte[1]));
        Assert.Throws<InvalidOperationException>(() => system.WriteString("*IDN?\n"));
        // A null buffer gives ArgumentNullException rather than the simulation error, so the
        // argument check comes first.
        Assert.Throws<ArgumentNullException>(() => system.WriteBytes(null));
        Assert.Throws<ArgumentNullException>(() => system.WriteString(null));
    }
}
