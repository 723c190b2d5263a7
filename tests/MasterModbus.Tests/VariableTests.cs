/*
 * Drives a device's variables through the module as a host would. It covers adding, listing and
 * removing them, editing them through validation processor chains, and parsing register, bit and
 * period text. It also covers the polling period, the comment and command variable, remote
 * updates, and renaming with a prefix and postfix. Each test starts with one COM1 device holding
 * one new variable, and reads that variable back from the shared variable repository after every
 * step.
 */
using MasterModbus.Application;
using MasterModbus.Application.Variables;
using MasterModbus.Domain;

namespace MasterModbus.Tests;

// A device's variables, their edits and validation, as a host calls them.
public class VariableTests
{
    private readonly RecordingHost _host = new();
    private readonly MasterModbusModule _module;
    private readonly Guid _device;
    private readonly Guid _variable;

    public VariableTests()
    {
        _module = _host.Start();
        _device = _module.SlaveDevices.AddNewSlaveDevice("COM1", InterfaceType.RS485, "COM1").UniqueId;
        _variable = _module.Variables.AddNewVariableToDevice(_device).UniqueId;
    }

    /// <summary>
    /// Read anew on every use, so each assertion sees the variable as the repository holds it now.
    /// </summary>
    private VariableModel Model => _module.VariableRepository.GetByUniqueId(_variable);

    /// <summary>
    /// The defaults describe a valid Boolean in register 0, bit 0, with one register and function
    /// OxO3, on the test's own variable and device.
    /// </summary>
    private ChangeValueCommand Command(string? name = "Temperature", VariableType type = VariableType.Boolean, string register = "0",
        int count = 1, string bit = "0", ModbusFunction function = ModbusFunction.OxO3, Guid? variable = null) =>
        new(type, name, register, count, bit, function, variable ?? _variable, _device, bitAvailability: true);

    // The chain a host composes for an edit of a variable: every field is validated, the host checks the type.
    private IValidateValueProcessor Chain(IValidateValueProcessor? nameProcessor = null) =>
        new ValidateVariableAddressIntersectingProcessor(_module.DeviceRepository, _host,
            new ValidateAddressIntersectingByTypeProcessor(_host, new AndValidateProcessor(
                nameProcessor ?? NameProcessor(),
                new ValidateRegisterRangeProcessor(new ParseRegisterCommandProcessor()),
                new ValidateBitRangeProcessor(new ParseBitCommandProcessor()),
                new ValidateRegisterCountProcessor(),
                new ChangeModbusFunctionProcessor(),
                new ChangeVariableTypeProcessor())));

    /// <summary>
    /// Used alone as an incomplete chain, or wrapped in a CapturingProcessor inside the full chain.
    /// </summary>
    private ValidateVariableNameProcessor NameProcessor() =>
        new(_module.DeviceRepository, _module.VariableRepository, _host, new TruncateNameToMaxLengthService());

    [Fact]
    public void Variables_are_added_listed_read_and_removed()
    {
        // The constructor's AddNewVariableToDevice has already told the host.
        Assert.Contains(nameof(IOutputAdapter.AddVariable), _host.Calls);
        Assert.Equal(new[] { _variable }, _module.Variables.GetDeviceVariables(_device).Select(v => v.UniqueId));
        Assert.Equal(_variable, _module.Variables.GetVariable(_variable).UniqueId);
        // An empty id gives an empty record with an empty name rather than an error.
        Assert.Equal((Guid.Empty, ""), (_module.Variables.GetVariable(Guid.Empty).UniqueId, _module.Variables.GetVariable(Guid.Empty).Name));

        // Cleared first, so the assertion shows that removing the variable marks the device
        // modified.
        _module.SlaveDevices.GetModelInfoByUniqueId(_device).IsModified = false;
        _module.Variables.RemoveVariableFromDeviceByUniqueId(_variable, _device);

        Assert.Contains(nameof(IOutputAdapter.RemoveVariableByUniqueId), _host.Calls);
        Assert.Empty(_module.Variables.GetDeviceVariables(_device));
        Assert.True(_module.SlaveDevices.GetModelInfoByUniqueId(_device).IsModified);
    }

    [Fact]
    public void Each_edit_through_a_complete_chain_changes_the_variable()
    {
        // One call with the complete chain applies every field of the command, not only the name:
        // type Long, register 100 and count 2. The host hears of the name, type and register.
        _module.Variables.SetVariableName(Command("Temperature", VariableType.Long, "100", 2), Chain());
        Assert.Equal(("Temperature", VariableType.Long, 100u, 2), (Model.Name, Model.Type, Model.Register.Address, Model.Register.Count));
        Assert.Contains("NotifyOnVariableNameChanging Temperature", _host.Calls);
        Assert.Contains(nameof(IOutputAdapter.ChangeVariableType), _host.Calls);
        Assert.Contains(nameof(IOutputAdapter.ChangeVariableRegister), _host.Calls);

        _module.Variables.SetVariableType(Command(type: VariableType.Float, register: "100", count: 2), Chain());
        Assert.Equal(VariableType.Float, Model.Type);
        // Long also accepts a single register, so the count drops to 1.
        _module.Variables.SetVariableRegisterCount(Command(type: VariableType.Long, register: "100"), Chain());
        Assert.Equal((VariableType.Long, 1), (Model.Type, Model.Register.Count));
        // With one register a Long may start at 65535, the top of the range.
        _module.Variables.SetVariableRegister(Command(type: VariableType.Long, register: "65535"), Chain());
        Assert.Equal(65535u, Model.Register.Address);
        _module.Variables.SetVariableBit(Command(register: "12", bit: "7"), Chain());
        Assert.Equal((VariableType.Boolean, 7u), (Model.Type, Model.Register.BitNumber));
        _module.Variables.SetModbusFunction(Command(register: "12", bit: "7", function: ModbusFunction.OxO1), Chain());
        Assert.Equal(ModbusFunction.OxO1, Model.Function);
    }

    [Fact]
    public void An_incomplete_chain_leaves_the_variable_unchanged()
    {
        // The name processor alone is not the complete chain, so the new variable's name stays
        // null.
        _module.Variables.SetVariableName(Command("Temperature"), NameProcessor());

        Assert.Null(Model.Name);
    }

    /// <summary>
    /// A Boolean allows registers up to 4095 and bits up to 15. A Boolean with two registers and a
    /// Float with one are also refused with the register-range message, and a blank name with the
    /// name message.
    /// </summary>
    [Theory]
    [InlineData("Temperature", VariableType.Boolean, "4096", 1, "0", "Register-address ranges from 0 to 4095")]
    [InlineData("Temperature", VariableType.Boolean, "0", 1, "16", "Bit ranges from 0 to 15")]
    [InlineData("Temperature", VariableType.Boolean, "0", 2, "0", "Register-address ranges from 0 to 4095")]
    [InlineData("Temperature", VariableType.Float, "0", 1, "0", "Register-address ranges from 0 to 4095")]
    [InlineData(" ", VariableType.Boolean, "0", 1, "0", "Variable name is invalid. Only letters or digits can be entered. Name must starts from first letter.")]
    public void An_edit_that_breaks_a_rule_is_refused_with_the_resource_message(string name, VariableType type, string register, int count, string bit, string message)
    {
        var refused = Assert.Throws<InvalidOperationException>(() =>
            _module.Variables.SetVariableName(Command(name, type, register, count, bit), Chain()));

        Assert.Equal(message, refused.Message);
        // A refused edit applies none of the command's fields.
        Assert.Null(Model.Name);
    }

    [Fact]
    public void A_long_name_is_cut_and_a_name_in_use_gives_a_validation_message()
    {
        var other = _module.Variables.AddNewVariableToDevice(_device).UniqueId;
        // A 250-character name is cut to 200 rather than refused.
        _module.Variables.SetVariableName(Command(new string('a', 250)), Chain());
        Assert.Equal(200, Model.Name.Length);

        // The wrapper keeps the name processor's result, so the test can read its messages.
        var capture = new CapturingProcessor(NameProcessor());
        // The second variable gets the first one's name at register 1. The clash comes back as a
        // ValidationMessage in the result, not as an exception.
        _module.Variables.SetVariableName(Command(Model.Name, register: "1", variable: other), Chain(capture));

        Assert.Contains(capture.Result!.Messages!, m => m is ValidationMessage { Text: "Variable name is already used for another variable" });
    }

    [Fact]
    public void Register_bit_and_period_text_is_parsed()
    {
        // Register parsing takes the variable id, unlike bit and period parsing.
        Assert.Equal(12u, _module.Variables.ParseRegister("12", _variable));
        Assert.Equal(3u, _module.Variables.ParseBit("3"));
        Assert.Equal(250, _module.Variables.ParsePeriod("250"));
        Assert.Equal("Register-address ranges from 0 to 4095", Assert.Throws<InvalidOperationException>(() => _module.Variables.ParseRegister("x", _variable)).Message);
        Assert.Equal("Bit ranges from 0 to 15", Assert.Throws<InvalidOperationException>(() => _module.Variables.ParseBit("x")).Message);
        Assert.Throws<InvalidOperationException>(() => _module.Variables.ParsePeriod("x"));
    }

    [Fact]
    public void Polling_period_changes_and_is_disabled()
    {
        _module.Variables.ChangePollingPeriod(500, _variable, _device);
        Assert.Equal(500, _module.Variables.GetVariable(_variable).Period);

        _module.Variables.DisablePollingPeriod(_variable, _device);
        // Disabling stores -1 as the period.
        Assert.Equal(-1, _module.Variables.GetVariable(_variable).Period);
        // The host hears both changes, in order, with their values.
        Assert.Equal(new[] { "NotifyOnVariablePeriodChanging 500", "NotifyOnVariablePeriodChanging -1" }, _host.Calls.Where(c => c.StartsWith("NotifyOnVariablePeriod")));
    }

    /// <summary>
    /// 9 and 65001 are both refused with one message.
    /// </summary>
    [Theory]
    [InlineData(9)]
    [InlineData(65001)]
    public void A_period_out_of_range_is_refused(int period)
    {
        var refused = Assert.Throws<InvalidOperationException>(() => _module.Variables.ChangePollingPeriod(period, _variable, _device));

        Assert.Equal("Period ranges from 0 to setting max", refused.Message);
    }

    [Fact]
    public void Comment_writing_by_changing_and_command_variable_are_set()
    {
        _module.Variables.SetVariableComment("outdoor", _variable, _device);
        _module.Variables.SetWritingByChanging(true, _variable, _device);
        // The command variable is chosen through the host's SelectVariable, and its name comes
        // back.
        var commandName = _module.Variables.SelectVariableAsCommand(_variable, _device);

        var data = _module.Variables.GetVariable(_variable);
        Assert.Equal(("outdoor", true, _host.SelectAnswer.VariableUniqueId), (data.Comment, data.ByChanging, data.VariableAsCommand));
        Assert.Equal("Host variable", commandName);
        Assert.Equal($"Host variable {data.VariableAsCommand}", _module.Variables.GetVariableNameAsCommand(data.VariableAsCommand));
        // A 1001-character comment is refused.
        Assert.Throws<InvalidOperationException>(() => _module.Variables.SetVariableComment(new string('c', 1001), _variable, _device));
    }

    [Fact]
    public void Each_remote_update_changes_the_variable_and_marks_its_device_modified()
    {
        var device = _module.SlaveDevices.GetModelInfoByUniqueId(_device);
        // Each entry pairs a remote update with a check that it took effect.
        var updates = new (Action Update, Func<bool> Changed)[]
        {
            (() => _module.RemoteUpdates.UpdateVariableName("Level", _variable, _device), () => Model.Name == "Level"),
            (() => _module.RemoteUpdates.UpdateVariableType(VariableType.Long, _variable, _device), () => Model.Type == VariableType.Long),
            (() => _module.RemoteUpdates.UpdateVariableRegister(40, 2, _variable, _device), () => Model.Register is { Address: 40, Count: 2 }),
            (() => _module.RemoteUpdates.UpdateVariableFunction(ModbusFunction.OxO4, _variable, _device), () => Model.Function == ModbusFunction.OxO4),
            (() => _module.RemoteUpdates.UpdateVariableBit(5, _variable, _device), () => Model.Register.BitNumber == 5),
            (() => _module.RemoteUpdates.UpdateVariableAddress(41, _variable, _device), () => Model.Register.Address == 41),
            (() => _module.RemoteUpdates.UpdateVariableRegisterCount(1, _variable, _device), () => Model.Register.Count == 1),
        };

        foreach (var (update, changed) in updates)
        {
            // Cleared before each update, so each one is shown to mark the device modified on its
            // own.
            device.IsModified = false;
            update();
            Assert.True(changed());
            Assert.True(device.IsModified);
        }
    }

    [Fact]
    public void Rename_device_variables_swaps_prefix_and_postfix()
    {
        _module.RemoteUpdates.UpdateVariableName("Level", _variable, _device);

        _module.RenameDeviceVariables.RenameVariables(_device, "Tank_", "_1");
        Assert.Equal("Tank_Level_1", Model.Name);
        // The second rename takes off the old prefix and postfix before adding the new ones, so
        // Tank_Level_1 becomes Silo_Level, not Silo_Tank_Level_1.
        _module.RenameDeviceVariables.RenameVariables(_device, "Silo_", "");

        Assert.Equal("Silo_Level", Model.Name);
        // The new prefix is stored on the device, and the device sent to the host carries the
        // empty postfix.
        Assert.Equal(("Silo_", ""), (_module.SlaveDevices.GetSlaveDeviceDataByGuid(_device).VariableNamesPrefix, _host.LastDevice!.VariableNamesPostfix));
        Assert.Contains("NotifyOnVariableNameChanging Silo_Level", _host.Calls);
    }

    /// <summary>
    /// Passes each command to the wrapped processor unchanged and keeps the last result.
    /// </summary>
    private sealed class CapturingProcessor(IValidateValueProcessor inner) : IValidateValueProcessor
    {
        public ChangeValueCommandResult? Result { get; private set; }

        public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command) => Result = inner.Handle(command);
    }
}
