// Stand-in for the IVI.NET IviDCPwr class interfaces (Ivi.DCPwr): only the members the driver implements.
using System.Collections.Generic;
using Ivi.Driver;

namespace Ivi.DCPwr
{
    public interface IIviDCPwr : IIviDriver
    {
        IIviDCPwrOutputCollection Outputs { get; }
        IIviDCPwrTrigger Trigger { get; }
    }

    public interface IIviDCPwrTrigger
    {
        void Abort();
        void Initiate();
        void SendSoftwareTrigger();
    }

    public interface IIviDCPwrOutputCollection : IEnumerable<IIviDCPwrOutput>
    {
        int Count { get; }
        IIviDCPwrOutput this[string name] { get; }
    }

    public enum MeasurementType
    {
        Voltage,
        Current
    }

    public interface IIviDCPwrOutput
    {
        string Name { get; }
        bool Enabled { get; set; }
        double VoltageLevel { get; set; }
        double CurrentLimit { get; set; }
        double OVPLimit { get; set; }
        double Measure(MeasurementType measurementType);
        double QueryVoltageLevelMax(double currentLimit);
        double QueryCurrentLimitMax(double voltageLevel);
    }
}
