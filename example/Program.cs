// Opens DrateRen, sets the output, reads it back and closes.
//   dotnet run --project example -- [resource name] [option string]
// Default: simulated, "Simulate=true, DriverSetup=Model=Bench 30-20 XR".
using System;
using DralaFen.DrateRen;
using Ivi.DCPwr;

// Without arguments the option string turns simulation on, so this placeholder is not opened as a
// VISA resource.
string resource = args.Length > 0 ? args[0] : "SIMULATED";
string options = args.Length > 1 ? args[1] : "Simulate=true, DriverSetup=Model=Bench 30-20 XR";
try
{
    using var driver = new DrateRen(resource, true, true, options);
    Console.WriteLine("{0} {1}, firmware {2}; driver {3} {4}", driver.Identity.InstrumentManufacturer, driver.Identity.InstrumentModel,
        driver.Identity.InstrumentFirmwareRevision, driver.Identity.Identifier, driver.Identity.Revision);
    // Both levels are set before the output is switched on, so it starts at 12 V with a 2 A
    // current setting.
    driver.Output.Voltage.Level = 12;
    driver.Output.Current.Level = 2;
    driver.Output.Enabled = true;
    Console.WriteLine("Measured {0} V, {1} A", driver.Output.Voltage.Measure(), driver.Output.Current.Measure());
    Console.WriteLine("Next error: {0}", driver.System.Errors.GetNextError());
    // This is the IviDCPwr view of the same output. Output1 is the only name its collection
    // accepts.
    IIviDCPwrOutput output = ((IIviDCPwr)driver).Outputs["Output1"];
    Console.WriteLine("{0}: enabled {1}, {2} V, {3} A limit", output.Name, output.Enabled, output.VoltageLevel, output.CurrentLimit);
    driver.Close();
    return 0;
}
catch (Exception e)
{
    // Every failure, such as an unknown option or a refused connection, ends here with exit code
    // 1.
    Console.Error.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
    return 1;
}
