/*
 * Maps IviDCPwr's output members onto the driver's own tree: CurrentLimit reads and writes the
 * current level, OVPLimit the voltage over-protection level, and the two maximum queries are
 * worked out from the driver's voltage, current and power ratings. The channel holds nothing but
 * the driver reference, so every read goes through to whatever the driver reports at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ivi.DCPwr;

namespace DralaFen.DrateRen
{
    /// <summary>
    /// The supply's one output, "Output1", seen through IviDCPwr. Each member calls the driver's
    /// own interface, so simulation and instrument I/O go through the same code; the output is
    /// also its own one-member collection.
    /// </summary>
    internal sealed class DrateRenOutputChannel : IIviDCPwrOutput, IIviDCPwrOutputCollection
    {
        private readonly DrateRen driver;

        public DrateRenOutputChannel(DrateRen driver)
        {
            this.driver = driver;
        }

        public string Name => "Output1";

        public bool Enabled
        {
            get => this.driver.Output.Enabled;
            set => this.driver.Output.Enabled = value;
        }

        public double VoltageLevel
        {
            get => this.driver.Output.Voltage.Level;
            set => this.driver.Output.Voltage.Level = value;
        }

        public double CurrentLimit
        {
            get => this.driver.Output.Current.Level;
            set => this.driver.Output.Current.Level = value;
        }

        public double OVPLimit
        {
            get => this.driver.Output.Voltage.OverProtectionLevel;
            set => this.driver.Output.Voltage.OverProtectionLevel = value;
        }

        /// <summary>
        /// Any value other than Voltage, Current included, measures current.
        /// </summary>
        public double Measure(MeasurementType measurementType) =>
            measurementType == MeasurementType.Voltage ? this.driver.Output.Voltage.Measure() : this.driver.Output.Current.Measure();

        /// <summary>
        /// Power sets the ceiling. With ratings of 60 V, 10 A and 200 W, a 5 A limit gives min(60,
        /// 200 / 5 = 40) = 40 V. A limit of 0 divides to infinity, so the voltage rating is
        /// returned.
        /// </summary>
        public double QueryVoltageLevelMax(double currentLimit) =>
            Math.Min(this.driver.VoltageRating, this.driver.PowerRating / currentLimit);

        /// <summary>
        /// The same rule the other way round: with the ratings above, 40 V gives min(10, 200 / 40 =
        /// 5) = 5 A, and 0 V gives the current rating.
        /// </summary>
        public double QueryCurrentLimitMax(double voltageLevel) =>
            Math.Min(this.driver.CurrentRating, this.driver.PowerRating / voltageLevel);

        public int Count => 1;

        public IIviDCPwrOutput this[string name]
        {
            get
            {
                // The comparison is ordinal and case-sensitive, so "output1" is rejected.
                if (name != this.Name)
                {
                    throw new ArgumentException(string.Format("Unknown output name: {0}", name));
                }
                return this;
            }
        }

        /// <summary>
        /// Yields this same object once, which matches Count.
        /// </summary>
        public IEnumerator<IIviDCPwrOutput> GetEnumerator()
        {
            yield return this;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
