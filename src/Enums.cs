/*
 * Defines the bit layouts of the instrument's status registers and the fixed text choices for
 * several settings, where each member carries its text in a Command attribute. In the register
 * enums each condition owns one bit, so one reading can hold several conditions and is tested by
 * masking.
 */
using System;
using Ivi.Driver;
using MindWorks.Nimbus;

namespace DralaFen.DrateRen
{
    #region Enums
    /// <summary>
    /// Bits combine by OR; for example Measuring, OutputActivated and ConstantVoltageMode together
    /// read 0x0310. Bit 0x1000 has no member.
    /// </summary>
    [Flags]
    public enum OperationStatusFlags
    {
        None = 0x0000,
        Calibrating = 0x0001,
        Setting = 0x0002,
        Ranging = 0x0004,
        Sweeping = 0x0008,
        Measuring = 0x0010,
        WaitingForTrigger = 0x0020,
        WaitingForArmed = 0x0040,
        Correcting = 0x0080,
        OutputActivated = 0x0100,
        ConstantVoltageMode = 0x0200,
        ConstantCurrentMode = 0x0400,
        ConstantPowerMode = 0x0800,
        InstrumentSummary = 0x2000,
        ProgramRunning = 0x4000,
    }

    /// <summary>
    /// Each member is a distinct bit, so 0x0003 means over-voltage and over-current at once.
    /// </summary>
    public enum QuestionableStatusFlags
    {
        None = 0x0000,
        OverVoltage = 0x0001,
        OverCurrent = 0x0002,
        SummaryOfTime = 0x0004,
        OverPower = 0x0008,
        SummaryOfTemperature = 0x0010,
        SummaryOfFrequency = 0x0020,
        SummaryOfPhase = 0x0040,
        SummaryOfModulation = 0x0080,
        NotCalibrated = 0x0100,
        SummaryOfHardware = 0x0200,
        WatchdogError = 0x0400,
        SelfTestError = 0x0800,
        OutputError = 0x1000,
        InstrumentSummary = 0x2000,
        CommandWarning = 0x4000,
    }

    public enum RemoteSenseStatus
    {
        /// <summary>
        /// Members take the default values 0 to 2; the state's name is in the Command text, not the
        /// number.
        /// </summary>
        [Command( "DORMANT" )]
        Dormant,
        [Command( "CALCULATING" )]
        Calculating,
        [Command( "COMPLETE" )]
        Complete
    }

    /// <summary>
    /// Status Byte Register - This register is read using the Serial Poll
    /// </summary>
    public enum ServiceRequestStatusFlags
    {
        /// <summary>
        /// Same bit layout as StatusByteFlags; only bit 0x40 is named differently.
        /// </summary>
        None = 0x00,
        Reserved1 = 0x01,
        Reserved2 = 0x02,
        ErrorQueue = 0x04,
        QuestionableStatus = 0x08,
        MessageAvailable = 0x10,
        StandardEventStatus = 0x20,
        NotUserSettable = 0x40,
        OperationStatus = 0x80
    }

    /// <summary>
    /// Status Byte Register - This register is read using the IEEE-488 command *STB?
    /// </summary>
    public enum StatusByteFlags
    {
        None = 0x00,
        Reserved1 = 0x01,
        Reserved2 = 0x02,
        ErrorQueue = 0x04,
        QuestionableStatus = 0x08,
        MessageAvailable = 0x10,
        StandardEventStatus = 0x20,
        Summary = 0x40,
        OperationStatus = 0x80
    }

    public enum TemperatureStatusFlags
    {
        /// <summary>
        /// Declaring None between the bits does not change any value; both board bits set give 3.
        /// </summary>
        OutputBoardOverTemperature = 0x1,
        None = 0x0,
        PrimaryBoardOverTemperature = 0x2
    }

    public enum AnalogScalingLevel
    {
        /// <summary>
        /// Underlying values are 0, 1 and 2, so casting the integer 10 does not yield Volt10; the
        /// voltage is only in the Command text.
        /// </summary>
        [Command( "3" )]
        Volt3,
        [Command( "5" )]
        Volt5,
        [Command( "10" )]
        Volt10
    }

    public enum AnalogOutputMode
    {
        [Command( "DISABLED" )]
        Disabled,
        [Command( "ENABLED" )]
        Enabled
    }

    public enum ControlSource
    {
        [Command( "REMOTE" )]
        Remote,
        [Command( "LOCAL" )]
        Local
    }

    /// <summary>
    /// Register replies are cast into these; bits with no member pass through.
    /// </summary>
    [Flags]
    public enum HardwareStatusFlags
    {
        /// <summary>
        /// With only None declared, HasFlag(None) is true for every value, so testing a specific
        /// bit needs a numeric mask.
        /// </summary>
        None = 0x0
    }

    [Flags]
    public enum ErrorConditionFlags
    {
        None = 0x0
    }

    #endregion
}
