/*
 * Implements all three host roles the module needs, so the tests can run it without the SCADA
 * host. Every notification appends its method name to Calls, some with an argument attached. The
 * device callbacks keep the last device passed. Questions are answered from settable properties,
 * or from values built out of the arguments.
 */
using Jalmenex.ExternalInterfaces.Interfaces;
using MasterModbus.Application;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;

namespace MasterModbus.Tests;

// The tests' own host: it offers interfaces, records what the module tells it and answers its questions.
internal sealed class RecordingHost : IOutputAdapter, IDeviceTemplateHost, IOpenFileDialogPresenter
{
    /// <summary>
    /// The tests rely on COM2 becoming unavailable after one device, while COM1 and Ethernet1 keep
    /// room. Tests that change this list do so before calling Start.
    /// </summary>
    public List<InterfaceDescriptionData> Interfaces { get; } = new()
    {
        new("COM1", "Serial port 1", InterfaceType.RS485),
        new("COM2", "Serial port 2", InterfaceType.RS485, 1),
        new("Ethernet1", "Network 1", InterfaceType.Ethernet),
    };

    /// <summary>
    /// Entries look like "NotifyOnVariableNameChanging Temperature" or
    /// "AddNewSlaveDeviceFromTemplate 1", so tests can check both that a call happened and its
    /// argument.
    /// </summary>
    public List<string> Calls { get; } = new();
    public SlaveDeviceData? LastDevice { get; private set; }
    /// <summary>
    /// Returned for every SelectVariable call. A test sets it to an answer with Guid.Empty to see
    /// the module treat the selection as no variable.
    /// </summary>
    public BindingVariableData SelectAnswer { get; set; } = new(Guid.NewGuid(), "Host variable");
    /// <summary>
    /// Empty until a template test sets it; both file dialogs return it.
    /// </summary>
    public string TemplatePath { get; set; } = "";

    /// <summary>
    /// Passes this one object as output adapter, template host and dialog presenter.
    /// </summary>
    public MasterModbusModule Start() => new(this, this, this);

    /// <summary>
    /// The name carries the id, so tests can check that a lookup used the right id.
    /// </summary>
    public BindingVariableData GetVariableByUniqueId(Guid variableUniqueId) => new(variableUniqueId, $"Host variable {variableUniqueId}");

    public BindingVariableData SelectVariable(Guid currentVariableId, IEnumerable<BaseCriteriaData> baseCriteriaData)
    {
        Calls.Add(nameof(SelectVariable));
        return SelectAnswer;
    }

    public void ChangeVariableRegister(VariableValidatingData variableData, Guid variableUniqueId, Guid deviceUniqueId) => Calls.Add(nameof(ChangeVariableRegister));

    public TypeDependentVariableParameters ChangeVariableType(VariableType type, uint register, int registerCount, uint bit, ModbusFunction function, Guid variableUniqueId, Guid deviceUniqueId)
    {
        Calls.Add(nameof(ChangeVariableType));
        // Echoes the type and function back, accepting whatever change is asked.
        return new TypeDependentVariableParameters(type, function);
    }

    public void NotifyOnVariableNameChanging(string name, Guid variableUniqueId, Guid deviceUniqueId) => Calls.Add($"{nameof(NotifyOnVariableNameChanging)} {name}");
    public void NotifyOnVariablePeriodChanging(int period, Guid variableUniqueId, Guid deviceUniqueId) => Calls.Add($"{nameof(NotifyOnVariablePeriodChanging)} {period}");
    public void NotifyOnVariableAsCommandChanging(Guid oldValue, Guid newValue, Guid variableUniqueId, Guid deviceUniqueId) => Calls.Add(nameof(NotifyOnVariableAsCommandChanging));
    public void NotifyOnVariableCommentChanging(string comment, Guid variableUniqueId, Guid deviceUniqueId) => Calls.Add(nameof(NotifyOnVariableCommentChanging));
    public void NotifyOnVariableByChanging(bool byChanging, Guid variableUniqueId, Guid deviceUniqueId) => Calls.Add(nameof(NotifyOnVariableByChanging));
    public void AddVariable(VariableModelData variable, Guid deviceUniqueId) => Calls.Add(nameof(AddVariable));
    public void RemoveVariableByUniqueId(Guid variableUniqueId, Guid deviceUniqueId) => Calls.Add(nameof(RemoveVariableByUniqueId));
    public void RemoveSlaveDeviceByUniqueId(Guid slaveDeviceUniqueId) => Calls.Add(nameof(RemoveSlaveDeviceByUniqueId));
    public IEnumerable<InterfaceDescriptionData> GetInterfaceDescriptions() => Interfaces;

    public void UpdateSlaveDevice(SlaveDeviceData slaveDevice)
    {
        Calls.Add(nameof(UpdateSlaveDevice));
        LastDevice = slaveDevice;
    }

    public void AddNewSlaveDevice(SlaveDeviceData slaveDeviceData)
    {
        Calls.Add(nameof(AddNewSlaveDevice));
        LastDevice = slaveDeviceData;
    }

    public void AddNewSlaveDeviceFromTemplate(SlaveDeviceData slaveDeviceData, IEnumerable<VariableModelData> variables)
    {
        Calls.Add($"{nameof(AddNewSlaveDeviceFromTemplate)} {variables.Count()}");
        LastDevice = slaveDeviceData;
    }

    public string GetInitialNetDeviceLocalDirectory() => Path.GetTempPath();
    /// <summary>
    /// Hands the selected paths back unchanged, so the module loads the file the dialog returned.
    /// </summary>
    public Task<IEnumerable<string>> RunDeviceTemplateConverter(IEnumerable<string> selectedPaths) => Task.FromResult(selectedPaths);
    public IReadOnlyCollection<string> ShowOpenFileDialog(string initialDirectoryPath, string filter, string dialogBoxTitle) => new[] { TemplatePath };
    public string ShowSaveFileDialog(string filter, string dialogBoxTitle) => TemplatePath;
}
