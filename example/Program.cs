// The example host's start: it plays the SCADA host's part, creates the module and imports the template file given,
// or, where there is none yet, makes a device with one variable and exports it there; then it prints every device.
using MasterModbus.Application;
using MasterModbus.Application.Variables;
using MasterModbus.Domain;
using MasterModbus.Example;

// Anything but exactly one argument prints the usage to standard error and ends with exit code 1.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <template file>");
    return 1;
}

// The path is made absolute once, and the same text is checked for existence here and returned by
// the host's dialogs.
var path = Path.GetFullPath(args[0]);
var host = new ExampleHost(path);
// The one host object fills all three constructor arguments.
var module = new MasterModbusModule(host, host, host);

if (File.Exists(path))
{
    // No path is passed, so the import works on whatever the host's open dialog returns.
    await module.ImportDeviceFromTemplate.ImportFromFiles();
    Console.WriteLine($"Imported {path}");
}
else
{
    var deviceId = module.SlaveDevices.AddNewSlaveDevice("COM1", InterfaceType.RS485, "COM1").UniqueId;
    var variableId = module.Variables.AddNewVariableToDevice(deviceId).UniqueId;
    var validation = new ValidateAddressIntersectingByTypeProcessor(host, new AndValidateProcessor(
        new ValidateVariableNameProcessor(module.DeviceRepository, module.VariableRepository, host, new TruncateNameToMaxLengthService()),
        new ValidateRegisterRangeProcessor(new ParseRegisterCommandProcessor()),
        new ValidateBitRangeProcessor(new ParseBitCommandProcessor()),
        new ValidateRegisterCountProcessor(),
        new ChangeModbusFunctionProcessor(),
        new ChangeVariableTypeProcessor()));
    // Register, count-free bit and name values go in as text for the parse and name processors in
    // the chain above to check.
    module.Variables.SetVariableName(new ChangeValueCommand(VariableType.Float, "Temperature", "100", 2, "0",
        ModbusFunction.OxO3, variableId, deviceId, bitAvailability: false), validation);
    // The export asks the host's save dialog for its target, so a second run finds the file and
    // takes the import branch.
    await module.ExportDeviceTemplate.Export(deviceId);
    Console.WriteLine($"Exported to {path}");
}

// Devices are listed the same way in both branches.
foreach (var device in module.DeviceRepository.LoadAll())
{
    Console.WriteLine($"{device.Name}: address {device.Address.Value} on {device.InterfaceName} ({device.Protocol})");
    foreach (var variable in module.Variables.GetDeviceVariables(device.UniqueId))
    {
        Console.WriteLine($"  {variable.Name}: {variable.Type} at register {variable.Register} x{variable.RegisterCount}, bit {variable.Bit}, {variable.Function}, period {variable.Period}");
    }
}

return 0;
