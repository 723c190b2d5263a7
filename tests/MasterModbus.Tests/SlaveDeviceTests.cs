/*
 * Drives the slave-device side of the module through its public properties against a recording
 * host. It covers interface availability, naming and addressing of new devices, the device limit,
 * restoring saved devices, every setting, address uniqueness and text validation. It also covers
 * moving between interfaces, binding status and poll variables, and removal. Each test runs on a
 * new class instance, so the host and module start empty.
 */
using DomainTemplates;
using MasterModbus.Application;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Application.Exceptions;
using MasterModbus.Domain;
using MasterModbus.Domain.Events;
using MasterModbus.Domain.Exceptions;

namespace MasterModbus.Tests;

// The module's start and its slave devices, as a host calls them.
public class SlaveDeviceTests
{
    private readonly RecordingHost _host = new();
    private readonly MasterModbusModule _module;

    public SlaveDeviceTests()
    {
        _module = _host.Start();
    }

    /// <summary>
    /// Defaults to COM1 with RS485, which the tests use as an interface that takes many devices.
    /// </summary>
    private SlaveDeviceData Add(string interfaceName = "COM1", InterfaceType type = InterfaceType.RS485) =>
        _module.SlaveDevices.AddNewSlaveDevice(interfaceName, type, interfaceName);

    [Fact]
    public void Start_reads_the_host_interfaces_and_tells_which_are_available()
    {
        // One device on COM2 is enough to make it unavailable, while COM1 still takes more.
        Add("COM2");

        Assert.Equal(new[] { "COM1", "COM2", "Ethernet1" }, _module.Interfaces.GetAllInterfaces().Select(i => i.Name));
        Assert.Equal(new[] { "COM1", "Ethernet1" }, _module.Interfaces.GetAllAvailableInterfaces().Select(i => i.Name));
        Assert.True(_module.Interfaces.CheckInterfaceAvailableByName("COM1"));
        Assert.False(_module.Interfaces.CheckInterfaceAvailableByName("COM2"));
        // An unknown interface name is an error, not merely unavailable.
        Assert.Throws<InvalidOperationException>(() => _module.Interfaces.CheckInterfaceAvailableByName("COM9"));
    }

    [Fact]
    public void Add_device_names_it_addresses_it_tells_the_host_and_raises_the_event()
    {
        var added = new List<SlaveDeviceAddedEvent>();
        // Disposing the registration removes the handler, so events raised after the block are not
        // collected here.
        using (DomainEvents.RegisterHandler<SlaveDeviceAddedEvent>(added.Add))
        {
            var first = Add();
            var second = Add();
            var network = Add("Ethernet1", InterfaceType.Ethernet);

            // Names count devices across the module, while addresses count per interface: the
            // third device is named Device name-3 yet gets address 1 on Ethernet1. The protocol
            // follows the interface type, Rtu for RS485 and TcpIp for Ethernet.
            Assert.Equal(("Device name-1", 1, ModbusProtocol.Rtu), (first.Name, first.Address, first.Protocol));
            Assert.Equal(("Device name-2", 2, ModbusProtocol.Rtu), (second.Name, second.Address, second.Protocol));
            Assert.Equal(("Device name-3", 1, ModbusProtocol.TcpIp), (network.Name, network.Address, network.Protocol));
        }

        Assert.Equal(3, _host.Calls.Count(c => c == nameof(IOutputAdapter.AddNewSlaveDevice)));
        // The events carry the same addresses, 1, 2 and 1, in the order the devices were added.
        Assert.Equal(new[] { 1, 2, 1 }, added.Select(e => e.Address));
    }

    [Fact]
    public void The_33rd_device_is_refused()
    {
        // Thirty-two devices on COM1 are accepted; the limit shows only on the next one.
        for (var i = 0; i < 32; i++)
        {
            Add();
        }

        Assert.Throws<MaximumDeviceCountException>(() => Add());
    }

    [Fact]
    public void Restore_adds_a_saved_device_with_its_variables()
    {
        var saved = Add();
        var variable = new VariableModelData(Guid.NewGuid(), "Pressure", VariableType.Float, 10, ModbusFunction.OxO4, 200, "bar", 0, Guid.Empty, true, 2);
        // A separate module with its own host receives the saved record, so nothing is shared with
        // the first module.
        var restoredModule = new RecordingHost().Start();

        restoredModule.SlaveDevices.AddDeviceFromData(saved);
        // The variable is added by its own call after the device; the restored device then lists
        // its id.
        restoredModule.Variables.AddVariableToDevice(variable, saved.UniqueId);

        var restored = restoredModule.SlaveDevices.GetSlaveDeviceDataByGuid(saved.UniqueId);
        Assert.Equal((saved.Name, saved.Address, saved.InterfaceName), (restored.Name, restored.Address, restored.InterfaceName));
        Assert.Equal(new[] { variable.UniqueId }, restored.Variables);
        var restoredVariable = Assert.Single(restoredModule.Variables.GetDeviceVariables(saved.UniqueId));
        Assert.Equal(("Pressure", VariableType.Float, 10u, 2, 200, true), (restoredVariable.Name, restoredVariable.Type, restoredVariable.Register, restoredVariable.RegisterCount, restoredVariable.Period, restoredVariable.ByChanging));
    }

    [Fact]
    public void Device_settings_mark_the_device_modified_and_update_the_host()
    {
        var id = Add().UniqueId;
        var modelInfo = _module.SlaveDevices.GetModelInfoByUniqueId(id);
        var edits = new Action[]
        {
            () => _module.SlaveDevices.SetDeviceName("Boiler", id),
            () => _module.SlaveDevices.SetProtocol(ModbusProtocol.Ascii, id),
            () => _module.SlaveDevices.SetAttemptCount(5, id),
            () => _module.SlaveDevices.SetResponseTimeout(250, id),
            () => _module.SlaveDevices.SetComment("boiler room", id),
            () => _module.SlaveDevices.SetElderByteForward(false, id),
            () => _module.SlaveDevices.SetElderRegisterForward(true, id),
            () => _module.SlaveDevices.SetUseGroupRequests(true, id),
            () => _module.SlaveDevices.SetRegistersPerRequestCount(32, id),
        };

        foreach (var edit in edits)
        {
            // Resetting the flag and the log before each edit checks every setter alone. Each must
            // mark the device modified and make exactly one UpdateSlaveDevice call.
            modelInfo.IsModified = false;
            _host.Calls.Clear();
            edit();
            Assert.True(modelInfo.IsModified);
            Assert.Equal(new[] { nameof(IOutputAdapter.UpdateSlaveDevice) }, _host.Calls);
        }

        var data = _module.SlaveDevices.GetSlaveDeviceDataByGuid(id);
        Assert.Equal(("Boiler", ModbusProtocol.Ascii, 5, 250, "boiler room"), (data.Name, data.Protocol, data.AttemptCount, data.ResponseTimeout, data.Comment));
        Assert.Equal((false, true, true, (ushort)32), (data.IsElderByteForward, data.IsElderRegisterForward, data.UseGroupRequests, data.RegistersPerRequestCount));
    }

    [Fact]
    public void Address_ip_address_and_port_change()
    {
        var id = Add("Ethernet1", InterfaceType.Ethernet).UniqueId;

        _module.SlaveDevices.SetAddress("7", InterfaceType.Ethernet, "Ethernet1", "0.0.0.0", "502", id);
        _module.SlaveDevices.SetIpAddress("127.0.0.2", "Ethernet1", InterfaceType.Ethernet, "7", "502", id);
        _module.SlaveDevices.SetPort("1502", "Ethernet1", InterfaceType.Ethernet, "7", "127.0.0.2", id);

        var data = _module.SlaveDevices.GetSlaveDeviceDataByGuid(id);
        Assert.Equal((7, "127.0.0.2", 1502u), (data.Address, data.IpAddress.ToString(), data.Port));
        Assert.True(_module.SlaveDevices.GetModelInfoByUniqueId(id).IsModified);
    }

    [Fact]
    public void A_duplicate_address_ip_address_or_port_is_refused()
    {
        // The two serial devices get addresses 1 and 2 on COM1; giving the second one address 1
        // clashes with the first.
        var serial = Add();
        var otherSerial = Add().UniqueId;
        Assert.Throws<DeviceWithThisAddressExistAlreadyException>(() =>
            _module.SlaveDevices.SetAddress(serial.Address.ToString(), InterfaceType.RS485, "COM1", "0.0.0.0", "502", otherSerial));

        Add("Ethernet1", InterfaceType.Ethernet);
        var otherNetwork = Add("Ethernet1", InterfaceType.Ethernet).UniqueId;
        _module.SlaveDevices.SetIpAddress("127.0.0.2", "Ethernet1", InterfaceType.Ethernet, "2", "502", otherNetwork);
        _module.SlaveDevices.SetAddress("1", InterfaceType.Ethernet, "Ethernet1", "127.0.0.2", "502", otherNetwork);
        Assert.Throws<DeviceWithThisAddressExistAlreadyException>(() =>
            _module.SlaveDevices.SetIpAddress("0.0.0.0", "Ethernet1", InterfaceType.Ethernet, "1", "502", otherNetwork));

        var thirdNetwork = Add("Ethernet1", InterfaceType.Ethernet).UniqueId;
        // The third network device, at address 3, first moves to port 1502, so address 1 is
        // accepted. Port 502 would then match the first device again.
        _module.SlaveDevices.SetPort("1502", "Ethernet1", InterfaceType.Ethernet, "3", "0.0.0.0", thirdNetwork);
        _module.SlaveDevices.SetAddress("1", InterfaceType.Ethernet, "Ethernet1", "0.0.0.0", "1502", thirdNetwork);
        Assert.Throws<DeviceWithThisAddressExistAlreadyException>(() =>
            _module.SlaveDevices.SetPort("502", "Ethernet1", InterfaceType.Ethernet, "1", "0.0.0.0", thirdNetwork));

        _module.SlaveDevices.SetIpAddress("127.0.0.2", "Ethernet1", InterfaceType.Ethernet, "1", "1502", thirdNetwork);
        Assert.Equal("127.0.0.2", _module.SlaveDevices.GetSlaveDeviceDataByGuid(thirdNetwork).IpAddress.ToString());
    }

    [Fact]
    public void Text_that_is_no_address_ip_address_or_port_is_refused_with_the_resource_message()
    {
        var id = Add("Ethernet1", InterfaceType.Ethernet).UniqueId;

        // 300 lies above the highest device address, 247.
        var address = Assert.Throws<DeviceAddressException>(() => _module.SlaveDevices.SetAddress("300", InterfaceType.Ethernet, "Ethernet1", "0.0.0.0", "502", id));
        var ipAddress = Assert.Throws<DeviceIpAddressException>(() => _module.SlaveDevices.SetIpAddress("no ip", "Ethernet1", InterfaceType.Ethernet, "1", "502", id));
        var port = Assert.Throws<DevicePortException>(() => _module.SlaveDevices.SetPort("no port", "Ethernet1", InterfaceType.Ethernet, "1", "0.0.0.0", id));

        Assert.Equal("Device address ranges from 1 to 247", address.Message);
        Assert.Equal("IP address ranges from 0.0.0.0 to 255.255.255.255", ipAddress.Message);
        Assert.Equal("Port ranges from 1 to 65535", port.Message);
        // A negative port gets the same message as text that is not a number.
        Assert.Equal(port.Message, Assert.Throws<DevicePortException>(() => _module.SlaveDevices.SetPort("-1", "Ethernet1", InterfaceType.Ethernet, "1", "0.0.0.0", id)).Message);
    }

    [Fact]
    public void A_device_moves_to_an_interface_with_room_and_not_to_a_full_one()
    {
        Add("COM2");
        var id = Add().UniqueId;

        // COM2 already holds the first device, so the move there is refused as busy, while
        // Ethernet1 takes the device.
        Assert.Throws<InterfaceBusyException>(() =>
            _module.SlaveDevices.SetInterfaceName("COM2", "COM2", InterfaceType.RS485, "2", "0.0.0.0", "502", id));
        _module.SlaveDevices.SetInterfaceName("Ethernet1", "Network 1", InterfaceType.Ethernet, "1", "0.0.0.0", "502", id);

        var data = _module.SlaveDevices.GetSlaveDeviceDataByGuid(id);
        Assert.Equal(("Ethernet1", InterfaceType.Ethernet), (data.InterfaceName, data.InterfaceType));
    }

    [Fact]
    public void Status_and_poll_variables_are_bound_through_the_host()
    {
        var id = Add().UniqueId;

        // The host's SelectVariable answer decides the binding: its name is returned and its id is
        // stored on the device.
        Assert.Equal("Host variable", _module.SlaveDevices.SelectStatusVariable(id));
        var status = _host.SelectAnswer.VariableUniqueId;
        _host.SelectAnswer = new BindingVariableData(Guid.NewGuid(), "Poll");
        Assert.Equal("Poll", _module.SlaveDevices.SelectPollVariable(id));

        var data = _module.SlaveDevices.GetSlaveDeviceDataByGuid(id);
        Assert.Equal((status, _host.SelectAnswer.VariableUniqueId), (data.StatusVariableUId, data.PollVariableUId));
        Assert.Equal($"Host variable {status}", _module.SlaveDevices.GetBindingVariable(status).VariableName);
        // An answer with Guid.Empty and an empty name makes the selection return null.
        _host.SelectAnswer = new BindingVariableData(Guid.Empty, "");
        Assert.Null(_module.SlaveDevices.SelectStatusVariable(id));
    }

    [Fact]
    public void Remove_device_removes_its_variables_tells_the_host_and_raises_the_event()
    {
        var id = Add().UniqueId;
        var variable = _module.Variables.AddNewVariableToDevice(id);
        var removed = new List<Guid>();

        using (DomainEvents.RegisterHandler<SlaveDeviceRemovedEvent>(e => removed.Add(e.DeviceUniqueId)))
        {
            _module.SlaveDevices.RemoveDeviceByUniqueId(id);
        }

        Assert.Equal(new[] { id }, removed);
        Assert.Contains(nameof(IOutputAdapter.RemoveSlaveDeviceByUniqueId), _host.Calls);
        // Removing the device also removes its variable from the variable repository.
        Assert.Null(_module.VariableRepository.GetByUniqueId(variable.UniqueId));
        Assert.Throws<SlaveDeviceModelNotFoundException>(() => _module.SlaveDevices.GetSlaveDeviceDataByGuid(id));
    }

    [Fact]
    public void Device_data_and_model_info_for_the_host()
    {
        var added = Add();
        var restored = new RecordingHost().Start();
        restored.SlaveDevices.AddDeviceFromData(added);

        Assert.Equal(added.UniqueId, _module.SlaveDevices.GetSlaveDeviceDataByGuid(added.UniqueId).UniqueId);
        // A device added as new starts modified; one restored from data does not.
        Assert.True(_module.SlaveDevices.GetModelInfoByUniqueId(added.UniqueId).IsModified);
        Assert.False(restored.SlaveDevices.GetModelInfoByUniqueId(added.UniqueId).IsModified);
    }
}
