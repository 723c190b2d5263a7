// Plays the SCADA host's part for the example: its interfaces, the variables it is told of,
// its file dialogs (both answer with the template path) and its template converter (paths handed back unchanged).
using Jalmenex.ExternalInterfaces.Interfaces;
using MasterModbus.Application;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;

namespace MasterModbus.Example;

internal sealed class ExampleHost(string templatePath) : IOutputAdapter, IOpenFileDialogPresenter, IDeviceTemplateHost
{
    /// <summary>
    /// Maps each variable id to its name; AddVariable, NotifyOnVariableNameChanging and
    /// AddNewSlaveDeviceFromTemplate fill it through the indexer, so a repeated id replaces the
    /// older name instead of throwing.
    /// </summary>
    private readonly Dictionary<Guid, string> _variables = new();

    public IEnumerable<InterfaceDescriptionData> GetInterfaceDescriptions() => new[]
    {
        new InterfaceDescriptionData("COM1", "COM1", InterfaceType.RS485, 32),
        new InterfaceDescriptionData("Ethernet1", "Ethernet1", InterfaceType.Ethernet),
    };

    /// <summary>
    /// An id that was never added or was removed still gives a result, with an empty name rather
    /// than an exception.
    /// </summary>
    public BindingVariableData GetVariableByUniqueId(Guid variableUniqueId) =>
        new(variableUniqueId, _variables.GetValueOrDefault(variableUniqueId, string.Empty));

    /// <summary>
    /// The criteria are ignored and the first stored variable whose id differs from the current one
    /// is returned; with ids A and B stored and A current, B comes back. With nothing else stored,
    /// the answer is Guid.Empty with an empty name.
    /// </summary>
    public BindingVariableData SelectVariable(Guid currentVariableId, IEnumerable<BaseCriteriaData> baseCriteriaData) =>
        _variables.Where(v => v.Key != currentVariableId).Select(v => new BindingVariableData(v.Key, v.Value)).FirstOrDefault()
        ?? new BindingVariableData(Guid.Empty, string.Empty);

    /// <summary>
    /// The type and function are handed back as given, and register, count and bit play no part in
    /// the answer.
    /// </summary>
    public TypeDependentVariableParameters ChangeVariableType(VariableType type, uint register, int registerCount, uint bit,
        ModbusFunction function, Guid variableUniqueId, Guid deviceUniqueId)
    {
        Print($"variable {variableUniqueId} is {type}, read by {function}");
        return new TypeDependentVariableParameters(type, function);
    }

    public void ChangeVariableRegister(VariableValidatingData variableData, Guid variableUniqueId, Guid deviceUniqueId) =>
        Print($"variable {variableUniqueId} at register {variableData.Register} x{variableData.RegisterCount}, bit {variableData.Bit}");

    /// <summary>
    /// Storing the new name here is what lets GetVariableByUniqueId and SelectVariable report the
    /// renamed variable later.
    /// </summary>
    public void NotifyOnVariableNameChanging(string name, Guid variableUniqueId, Guid deviceUniqueId)
    {
        _variables[variableUniqueId] = name;
        Print($"variable {variableUniqueId} is named {name}");
    }

    public void NotifyOnVariablePeriodChanging(int period, Guid variableUniqueId, Guid deviceUniqueId) => Print($"variable {variableUniqueId} period {period}");

    public void NotifyOnVariableAsCommandChanging(Guid oldValue, Guid newValue, Guid variableUniqueId, Guid deviceUniqueId) =>
        Print($"variable {variableUniqueId} command variable {newValue}");

    public void NotifyOnVariableCommentChanging(string comment, Guid variableUniqueId, Guid deviceUniqueId) => Print($"variable {variableUniqueId} comment {comment}");

    public void NotifyOnVariableByChanging(bool byChanging, Guid variableUniqueId, Guid deviceUniqueId) => Print($"variable {variableUniqueId} written by changing: {byChanging}");

    /// <summary>
    /// A null name is kept as an empty string, so lookups never return null for a known id.
    /// </summary>
    public void AddVariable(VariableModelData variable, Guid deviceUniqueId)
    {
        _variables[variable.UniqueId] = variable.Name ?? string.Empty;
        Print($"variable {variable.UniqueId} added to device {deviceUniqueId}");
    }

    /// <summary>
    /// Removing an id that is not stored leaves the dictionary unchanged and still prints the
    /// notice.
    /// </summary>
    public void RemoveVariableByUniqueId(Guid variableUniqueId, Guid deviceUniqueId)
    {
        _variables.Remove(variableUniqueId);
        Print($"variable {variableUniqueId} removed");
    }

    public void UpdateSlaveDevice(SlaveDeviceData slaveDevice) => Print($"device {slaveDevice.Name} updated");

    public void AddNewSlaveDevice(SlaveDeviceData slaveDeviceData) => Print($"device {slaveDeviceData.Name} added at address {slaveDeviceData.Address} on {slaveDeviceData.InterfaceName}");

    /// <summary>
    /// Every template variable is recorded before the notice, so the imported variables can be
    /// looked up and selected like added ones.
    /// </summary>
    public void AddNewSlaveDeviceFromTemplate(SlaveDeviceData slaveDeviceData, IEnumerable<VariableModelData> variables)
    {
        foreach (var variable in variables)
        {
            _variables[variable.UniqueId] = variable.Name;
        }

        Print($"device {slaveDeviceData.Name} added from a template at address {slaveDeviceData.Address} on {slaveDeviceData.InterfaceName}");
    }

    public void RemoveSlaveDeviceByUniqueId(Guid slaveDeviceUniqueId) => Print($"device {slaveDeviceUniqueId} removed");

    /// <summary>
    /// The directory, filter and title are ignored; the answer is always a one-item collection.
    /// </summary>
    public IReadOnlyCollection<string> ShowOpenFileDialog(string initialDirectoryPath, string filter, string dialogBoxTitle) => new[] { templatePath };

    public string ShowSaveFileDialog(string filter, string dialogBoxTitle) => templatePath;

    public string GetInitialNetDeviceLocalDirectory() => Directory.GetCurrentDirectory();

    /// <summary>
    /// The task is already complete when returned, so awaiting it finishes at once with the same
    /// sequence.
    /// </summary>
    public Task<IEnumerable<string>> RunDeviceTemplateConverter(IEnumerable<string> selectedPaths) => Task.FromResult(selectedPaths);

    /// <summary>
    /// The "host:" prefix keeps these notices apart from the lines Program prints itself.
    /// </summary>
    private static void Print(string notification) => Console.WriteLine($"host: {notification}");
}
