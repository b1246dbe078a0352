// Stand-in for the IVI.NET shared components (Ivi.Driver): only the types and members the driver uses.
using System;

namespace Ivi.Driver
{
    public interface IIviDriver : IDisposable
    {
        IIviDriverOperation DriverOperation { get; }
        IIviDriverIdentity Identity { get; }
        IIviDriverUtility Utility { get; }
        void Close();
    }

    public interface IIviDriverOperation
    {
        string LogicalName { get; }
        string IOResourceDescriptor { get; }
        bool Cache { get; set; }
        bool QueryInstrumentStatus { get; set; }
        bool RangeCheck { get; set; }
        bool Simulate { get; set; }
        string DriverSetup { get; }
        void ResetInterchangeCheck();
        void InvalidateAllAttributes();
        event EventHandler<WarningEventArgs> Warning;
        event EventHandler<CoercionEventArgs> Coercion;
        event EventHandler<InterchangeCheckWarningEventArgs> InterchangeCheckWarning;
    }

    public interface IIviComponentIdentity
    {
        string Description { get; }
        string Revision { get; }
        string Vendor { get; }
    }

    public interface IIviDriverIdentity : IIviComponentIdentity
    {
        string InstrumentManufacturer { get; }
        string InstrumentModel { get; }
        string InstrumentFirmwareRevision { get; }
        string Identifier { get; }
        int SpecificationMajorVersion { get; }
        int SpecificationMinorVersion { get; }
        string[] GetSupportedInstrumentModels();
        string[] GetGroupCapabilities();
    }

    public interface IIviDriverUtility
    {
        ErrorQueryResult ErrorQuery();
        SelfTestResult SelfTest();
        void Disable();
        void ResetWithDefaults();
        void Reset();
        IIviDriverLock Lock();
        IIviDriverLock Lock(PrecisionTimeSpan maxTime);
    }

    public interface IIviDriverLock : IDisposable
    {
    }

    public enum LockType
    {
        None,
        /// <summary> One lock shared by every driver of the process opened with the same access key. </summary>
        AppDomain
    }

    /// <summary>
    /// Holds only a double millisecond count, zero by default. IVI.NET's PrecisionTimeSpan also
    /// offers arithmetic, comparison and other units.
    /// </summary>
    public struct PrecisionTimeSpan
    {
        public double TotalMilliseconds { get; private set; }

        public static PrecisionTimeSpan FromMilliseconds(double milliseconds)
        {
            return new PrecisionTimeSpan { TotalMilliseconds = milliseconds };
        }
    }

    public struct ErrorQueryResult
    {
        public ErrorQueryResult(int code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    public struct SelfTestResult
    {
        public SelfTestResult(int code, string message)
        {
            this.Code = code;
            this.Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    /// <summary>
    /// These carry no data here, unlike IVI.NET's event arguments, which carry the warning or
    /// coercion text.
    /// </summary>
    public class WarningEventArgs : EventArgs
    {
    }

    public class CoercionEventArgs : EventArgs
    {
    }

    public class InterchangeCheckWarningEventArgs : EventArgs
    {
    }
}
