/*
 * Declares the driver's instrument-specific API as nested groups under IDrateRen, which also
 * brings in the IVI inherent members through IIviDriver. The groups cover system I/O and setup,
 * the status registers, two-point calibration, and the output's voltage, current, power and
 * remote-sense settings. The interfaces hold no behavior; the IviDCPwr output channel reaches the
 * instrument through Output.
 */
using System;
using Ivi.Driver;

namespace DralaFen.DrateRen
{
    #region Interfaces
    /// <summary>
    /// Root interface of the driver; each sub-interface is the same driver object seen through
    /// another interface.
    /// </summary>
    public interface IDrateRen : IIviDriver
    {
        IDrateRenSystem System { get; }
        IDrateRenStatus Status { get; }
        IDrateRenCalibration Calibration { get; }
        IDrateRenOutput Output { get; }
    }

    public interface IDrateRenSystem
    {
        PrecisionTimeSpan IOTimeout { get; set; }
        /// <summary>
        /// This is typed as VISA formatted I/O, so a caller can send any command with
        /// PrintfAndFlush and read its reply with Scanf.
        /// </summary>
        Ivi.Visa.IMessageBasedFormattedIO DirectIO { get; }
        AnalogOutputMode AnalogOutputMode { get; set; }
        string Capabilities { get; }
        ControlSource ControlSource { get; set; }
        string LastSelfTestResult { get; }
        string ScpiVersion { get; }
        AnalogScalingLevel AnalogVoltageScalingLevel { get; set; }
        AnalogScalingLevel AnalogCurrentScalingLevel { get; set; }
        IDrateRenSystemErrors Errors { get; }
        /// <summary>
        /// ReadBytes, ReadString, WriteBytes and WriteString are the unformatted counterparts to
        /// DirectIO.
        /// </summary>
        byte[] ReadBytes();
        string ReadString();
        void WriteBytes(byte[] Buffer);
        void WriteString(string Data);
        void ClearSelfTestResults();
        void SaveState();
    }

    public interface IDrateRenSystemErrors
    {
        ErrorConditionFlags Condition { get; }
        int ErrorCount { get; }
        string GetNextError();
        void Clear();
    }

    public interface IDrateRenStatus
    {
        IDrateRenStatusOperation Operation { get; }
        IDrateRenStatusQuestionable Questionable { get; }
        IDrateRenStatusStandardEvent StandardEvent { get; }
        IDrateRenStatusStatusByte StatusByte { get; }
        void Clear();
        void Preset();
        void SetOperationComplete();
    }

    public interface IDrateRenStatusOperation
    {
        /// <summary>
        /// Each status node pairs condition and event registers, typed as flag enums, with an
        /// enable register kept as a plain short. A caller builds an enable mask by casting flag
        /// values.
        /// </summary>
        OperationStatusFlags ConditionRegister { get; }
        short EnableRegister { get; set; }
        OperationStatusFlags EventRegister { get; }
    }

    public interface IDrateRenStatusQuestionable
    {
        QuestionableStatusFlags ConditionRegister { get; }
        short EnableRegister { get; set; }
        QuestionableStatusFlags EventRegister { get; }
        IDrateRenStatusQuestionableHardware Hardware { get; }
        IDrateRenStatusQuestionableTemperature Temperature { get; }
    }

    public interface IDrateRenStatusQuestionableHardware
    {
        HardwareStatusFlags ConditionRegister { get; }
        short EnableRegister { get; set; }
        HardwareStatusFlags EventRegister { get; }
    }

    public interface IDrateRenStatusQuestionableTemperature
    {
        TemperatureStatusFlags ConditionRegister { get; }
        short EnableRegister { get; set; }
        TemperatureStatusFlags EventRegister { get; }
    }

    /// <summary>
    /// The standard event node has no condition register, only an enable mask and an event
    /// register.
    /// </summary>
    public interface IDrateRenStatusStandardEvent
    {
        short EnableRegister { get; set; }
        ServiceRequestStatusFlags EventRegister { get; }
    }

    public interface IDrateRenStatusStatusByte
    {
        /// <summary>
        /// This mask is a byte, unlike the short enable registers of the other nodes.
        /// </summary>
        byte EnableRegister { get; set; }
        StatusByteFlags EventRegister { get; }
    }

    public interface IDrateRenCalibration
    {
        /// <summary>
        /// Takes two points, each a set value and the value measured for it; ConfigureVoltage has
        /// the same shape.
        /// </summary>
        void ConfigureCurrent(double setCurrent1, double measuredCurrent1, double setCurrent2, double measuredCurrent2);
        void ConfigureVoltage(double setVoltage1, double measuredVoltage1, double setVoltage2, double measuredVoltage2);
    }

    public interface IDrateRenOutput
    {
        bool AutoStartEnabled { get; set; }
        bool Enabled { get; set; }
        IDrateRenOutputCurrent Current { get; }
        IDrateRenOutputVoltage Voltage { get; }
        IDrateRenOutputPower Power { get; }
        IDrateRenOutputRemoteSense RemoteSense { get; }
    }

    public interface IDrateRenOutputCurrent
    {
        /// <summary>
        /// The IviDCPwr output uses this as its CurrentLimit, so a level set here is the limit read
        /// there, and the reverse.
        /// </summary>
        double Level { get; set; }
        double OverProtectionLevel { get; set; }
        double Measure();
        void SetMaxLevel();
        void SetMinLevel();
    }

    public interface IDrateRenOutputVoltage
    {
        double Level { get; set; }
        double OverProtectionLevel { get; set; }
        double Measure();
        void SetMaxLevel();
        void SetMinLevel();
    }

    /// <summary>
    /// Power has level and protection settings but, unlike voltage and current, no Measure.
    /// </summary>
    public interface IDrateRenOutputPower
    {
        double Level { get; set; }
        double OverProtectionLevel { get; set; }
        void SetMaxLevel();
        void SetMinLevel();
    }

    public interface IDrateRenOutputRemoteSense
    {
        bool Enabled { get; set; }
        double Resistance { get; set; }
        RemoteSenseStatus CalculationStatus { get; }
        /// <summary>
        /// Returns nothing; the outcome is read afterwards from CalculationStatus.
        /// </summary>
        void CalculateResistance(double current);
    }

    #endregion
}
