/*
 * Exports a device with one named variable to a template file and imports it back. The tests check
 * the file's text, the new devices' addresses and variables, and that import is refused when no
 * interface of the template's type exists.
 */
using MasterModbus.Application;
using MasterModbus.Domain;

namespace MasterModbus.Tests;

// A device exported as a template file and imported back as a new device.
public sealed class DeviceTemplateTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a fresh temporary file. The recording host's save and open dialogs
    /// both return this path, so export and import meet at the same file.
    /// </summary>
    private readonly RecordingHost _host = new() { TemplatePath = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.dvtpe") };

    /// <summary>
    /// File.Delete does not throw when the file was never written.
    /// </summary>
    public void Dispose() => File.Delete(_host.TemplatePath);

    private static async Task<Guid> ExportDeviceWithVariable(MasterModbusModule module)
    {
        var device = module.SlaveDevices.AddNewSlaveDevice("COM1", InterfaceType.RS485, "COM1").UniqueId;
        var variable = module.Variables.AddNewVariableToDevice(device).UniqueId;
        module.RemoteUpdates.UpdateVariableName("Temperature", variable, device);
        await module.ExportDeviceTemplate.Export(device);
        return device;
    }

    [Fact]
    public async Task An_exported_device_imports_as_a_new_device_at_the_next_free_address()
    {
        var module = _host.Start();
        var exported = await ExportDeviceWithVariable(module);

        var file = await File.ReadAllTextAsync(_host.TemplatePath);
        Assert.Contains("\"Name\": \"Device name-1\"", file);
        Assert.Contains("\"Name\": \"Temperature\"", file);

        // Two imports of the same file give two more devices. The test expects addresses 2 and 3,
        // since the exported device holds address 1 on COM1.
        await module.ImportDeviceFromTemplate.ImportFromFiles();
        await module.ImportDeviceFromTemplate.ImportFromFiles();

        var imported = module.DeviceRepository.LoadAll().Where(d => d.UniqueId != exported).ToList();
        Assert.Equal(new[] { 2, 3 }, imported.Select(d => d.Address.Value));
        Assert.All(imported, d => Assert.Equal(new[] { "Temperature" }, module.Variables.GetDeviceVariables(d.UniqueId).Select(v => v.Name)));
        Assert.Contains($"{nameof(RecordingHost.AddNewSlaveDeviceFromTemplate)} 1", _host.Calls);
    }

    [Fact]
    public async Task Import_without_an_available_interface_of_the_template_type_is_refused()
    {
        await ExportDeviceWithVariable(_host.Start());
        var networkOnly = new RecordingHost { TemplatePath = _host.TemplatePath };
        // With both RS485 entries removed only Ethernet1 is left, so the RS485 template finds no
        // interface.
        networkOnly.Interfaces.RemoveAll(i => i.InterfaceType == InterfaceType.RS485);

        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => networkOnly.Start().ImportDeviceFromTemplate.ImportFromFiles());

        Assert.Equal("All interfaces are busy", refused.Message);
    }
}
