using System.Buffers.Binary;
using System.Runtime.Serialization;
using Jalmenex.General;

namespace MasterModbus.Domain;

// SlaveDeviceModel (aggregate root #1) - implements a device model with variables to work with the device via modbus addressing
public sealed class SlaveDeviceModel
  : DomainTemplates.Entity<System.Guid>,
    Jalmenex.ExternalInterfaces.IModelInfo {
  // The physical address of a modbus device.
  public DeviceAddress Address { get; set; }
  // The number of retries if there is no answer to the request from the device.
  public int AttemptCount { get; set; } = 3;
  // Timeout for waiting for a response to a request for the device.
  public int ResponseTimeout { get; set; } = 100;
  public System.Net.IPAddress IpAddress { get; set; } = System.Net.IPAddress.Any;
  public uint Port { get; set; } = 502;
  // Order of bytes, little-endian (true) or big-endian (false)
  public bool IsElderByteForward { get; set; } = true;
  // Order of registers in long or float variables, little-endian (true) or big-endian (false)
  public bool IsElderRegisterForward { get; set; }
  // Gets or sets a value indicating whether group requests are enabled.
  public bool UseGroupRequests { get; set; }
  // Gets or sets the maximum number of registers per request.
  public ushort RegistersPerRequestCount { get; set; } = 16;
  // Device variable prefix
  public string VariableNamesPrefix { get; set; } = string.Empty;
  // Suffix for device variables
  public string VariableNamesPostfix { get; set; } = string.Empty;

  
  // Constructor that creates a new device of the "SlaveDeviceModel" type.
  // It needs the device address and the name of the interface to which it will be connected (the interface must already exist).
  internal SlaveDeviceModel(
    System.Guid uniqueId,
    string name,
    string interfaceName,
    InterfaceType interfaceType,
    DeviceAddress address,
    IEnumerable<System.Guid>? variableModels = null,
    SlaveDeviceMetaData? metaData = null) {
    // An empty Guid counts as a missing identifier, because it would make entity identity
    // meaningless.
    if (uniqueId.Equals(System.Guid.Empty)) {
      throw new ArgumentNullException(nameof(uniqueId));
    }
    // The name is checked before any field is assigned, so an invalid name leaves no half-built
    // device behind.
    EnforceInterfaceNameInvariants(interfaceName);
    Address = address;
    UniqueId = uniqueId;
    Name = name;
    InterfaceName = interfaceName;
    InterfaceType = interfaceType;
    // The protocol follows from the interface type: RS485 gives Rtu and Ethernet gives TcpIp. This
    // constructor never picks Ascii, and any other type throws.
    Protocol = InterfaceType switch {
      InterfaceType.RS485 => ModbusProtocol.Rtu,
      InterfaceType.Ethernet => ModbusProtocol.TcpIp,
      _ => throw new NotSupportedException()
    };
    // The ids are copied into a private list, so later changes to the caller's sequence do not
    // reach the device.
    _variableModels = new List<Guid>(variableModels ?? Enumerable.Empty<Guid>());
    // Without supplied metadata the device gets a fresh random template id stamped with the local
    // time.
    MetaData = metaData ?? new SlaveDeviceMetaData(Guid.NewGuid(), DateTime.Now);
  }

  // Unique device identifier
  public System.Guid UniqueId { get; }
  public string Name { get; set; }
  // Name of the device interface (serial port or IP address)
  private string _interfaceName;
  public InterfaceType InterfaceType { get; set; }
  public ModbusProtocol Protocol { get; set; }
  // Gets or sets the assignment of the interface to which the device is connected.
  public string InterfaceName {
    get => _interfaceName;
    set {
      EnforceInterfaceNameInvariants(value);
      _interfaceName = value;
    }
  }
  // Device comment
  public string? Comment { get; set; }
  // A variable that shows the status of communication with the device (one bit per device)
  public System.Guid StatusVariableUId { get; set; }
  // A variable that shows the communication status of the device (always "1")
  public System.Guid PollVariableUId { get; set; }
  private readonly List<System.Guid> _variableModels;

  internal void AddVariable(System.Guid variableUniqueId) {
    // Duplicate ids are rejected with InvalidOperationException; the check is a linear scan of the
    // list.
    if (_variableModels.IndexOf(variableUniqueId) >= 0) {
      throw new InvalidOperationException();
    }
    _variableModels.Add(variableUniqueId);
  }
  
  internal void RemoveVariableByUniqueId(System.Guid variableUniqueId) {
    // Guid.Empty is rejected, while an id that is not in the list is silently ignored.
    if (variableUniqueId == default) {
      throw new ArgumentNullException(nameof(variableUniqueId));
    }
    _variableModels.Remove(variableUniqueId);
  }
  
  /// <summary>
  /// Hands out the live list rather than a copy, so it reflects later AddVariable and
  /// RemoveVariableByUniqueId calls.
  /// </summary>
  internal IEnumerable<System.Guid> GetAllVariables() => _variableModels;

  private bool _isModified;

  public bool IsModified {
    get => _isModified;
    set {
      _isModified = value;
      // Only setting true replaces MetaData; setting false keeps the current metadata id.
      if (value) {
        // Here "_isModified" stands for dirty bit, and if substate of slave has changed then
        // identifier of device's meta-data will be change for try to rewrite configuration of
        // runtime-components, we know that Configuration of device only if identifiers of metadata
        // is different, in any other cases we thinks that configuration has not changed, so that's
        // why we need to indicate that device meta-data has changed if its substate has changed.
        MetaData = MetaData.CloneWithNewId();
      }
    }
  }

  /// <summary>
  /// Never assigned in this class, so it is always null.
  /// </summary>
  public Jalmenex.ExternalInterfaces.IModelInfo? ParentModelInfo { get; }
  public Jalmenex.ExternalInterfaces.Interfaces.INodeContainer CreateNodeContainer(
    Jalmenex.ExternalInterfaces.Interfaces.IModuleHost host) {
    throw new NotSupportedException();
  }
  public IList<Jalmenex.ExternalInterfaces.IModelInfo> GetModelChildren() => Array.Empty<Jalmenex.ExternalInterfaces.IModelInfo>();
  public IEnumerable<Jalmenex.ExternalInterfaces.IParameter> GetDeviceParameters(
    Jalmenex.ExternalInterfaces.IDeviceParameterFactory parameterFactory) {
    yield break;
  }
  public void MarkAsNew() {
    // Writes the field directly, so marking a device as new does not issue a new metadata id.
    _isModified = true;
  }
  
  /// <summary>
  /// Null and empty strings are both rejected with ArgumentNullException.
  /// </summary>
  private static void EnforceInterfaceNameInvariants(string? interfaceName) {
    if (string.IsNullOrEmpty(interfaceName)) {
      throw new ArgumentNullException(nameof(interfaceName));
    }
  }
  protected override Guid GetUniqueAttribute() => UniqueId;

  /// <summary>
  /// Metadate about slave-device (used formore comfort versioning in UI model).
  /// </summary>
  public SlaveDeviceMetaData MetaData { get; private set; }
}

// ModbusMaster Model (aggregate root) - represents a model of the settings module
public sealed class MasterModbusModel : Jalmenex.ExternalInterfaces.IModelInfo {
  public bool IsModified { get; set; }
  public Jalmenex.ExternalInterfaces.IModelInfo? ParentModelInfo { get; }

  public Jalmenex.ExternalInterfaces.Interfaces.INodeContainer
    CreateNodeContainer(Jalmenex.ExternalInterfaces.Interfaces.IModuleHost host) {
    throw new NotSupportedException();
  }
  public IList<Jalmenex.ExternalInterfaces.IModelInfo> GetModelChildren() {
    return Array.Empty<Jalmenex.ExternalInterfaces.IModelInfo>();
  }
  public IEnumerable<Jalmenex.ExternalInterfaces.IParameter>
    GetDeviceParameters(Jalmenex.ExternalInterfaces.IDeviceParameterFactory parameterFactory) {
    yield break;
  }
}

// Variable - user variable entity (e.g. analog input "AI 4 channel")
public sealed class VariableModel
  : DomainTemplates.Entity<System.Guid>,
    IDeepCloneable<VariableModel> {
  public System.Guid UniqueId { get; }
  // The name of the variable
  public string Name { get; private set; }

  internal VariableModel(
    System.Guid uniqueId,
    string name,
    VariableType variableType,
    VariableRegister? register = default, 
    string? comment = default,
    ModbusFunction function = ModbusFunction.OxO3,
    System.Guid variableAsCommand = default,
    Period? period = default) {
    Name = name;
    UniqueId = uniqueId;
    _period = period ?? new Period();
    // Without a register the variable starts at address 0, bit 0, using two registers for Float
    // and one otherwise. VariableType.Unknown makes VariableRegister throw.
    _register = register ?? new VariableRegister(0, 0, registerCount: variableType == VariableType.Float ? 2 : 1, variableType: variableType);
    Type = variableType;
    VariableAsCommand = variableAsCommand;
    _comment = comment;
    Function = function;
  }

  // Data type for variable
  public VariableType Type { get; private set; }
  private VariableRegister _register;
  // Register of the variable
  public VariableRegister Register => _register;

  private string? _comment;
  // Comment to the variable
  public string? Comment => _comment;

  // Modbus Function
  public ModbusFunction Function { get; private set; }

  private Period _period;
  // The polling interval of the device modbus
  public Period Period => _period;

  // Associated variable for control executing RPC methods
  public System.Guid VariableAsCommand { get; set; }
  // Flag of variable trigger as (by-change)
  public bool ByChanging { get; set; }

  protected override Guid GetUniqueAttribute() => UniqueId;

  internal void ChangeRegister(VariableRegister newRegister) {
    // Record equality compares Address, BitNumber and Count, so assigning an equal register raises
    // no event.
    if (_register == newRegister) {
      return;
    }
    _register = newRegister;
    DomainTemplates.DomainEvents.RaiseWithDeferredCreation<Domain.Events.RegisterChangedEvent>(
      () => new Domain.Events.RegisterChangedEvent(
        newRegister.Address, newRegister.BitNumber, Type, UniqueId));
  }
  
  internal void ChangeName(string newValue) {
    // Uses a current-culture comparison; an equal name raises no event.
    if (string.Equals(Name, newValue, StringComparison.CurrentCulture)) {
      return;
    }
    Name = newValue;
    DomainTemplates.DomainEvents.RaiseWithDeferredCreation<Domain.Events.VariableNameChangedEvent>(() =>
      new Domain.Events.VariableNameChangedEvent(newValue, UniqueId));
  }
  internal void ChangeComment(string newValue) {
    // Unlike ChangeName, this raises an event on every call, even for an unchanged value;
    // ChangePeriod and ChangeFunction do the same.
    _comment = newValue;
    DomainTemplates.DomainEvents.RaiseWithDeferredCreation<Domain.Events.VariableCommentChangedEvent>(() =>
      new Domain.Events.VariableCommentChangedEvent(newValue, UniqueId));
  }
  internal void ChangePeriod(Period newValue) {
    _period = newValue;
    DomainTemplates.DomainEvents.RaiseWithDeferredCreation<Domain.Events.PeriodChangedEvent>(() =>
      new Domain.Events.PeriodChangedEvent(newValue.Disabled ? -1 : newValue.Value, UniqueId));
  }
  internal void ChangeFunction(ModbusFunction newValue) {
    Function = newValue;
    DomainTemplates.DomainEvents.RaiseWithDeferredCreation<Domain.Events.ModbusFunctionChangedEvent>(() =>
      new Domain.Events.ModbusFunctionChangedEvent(newValue, UniqueId));
  }
  internal void ChangeType(VariableType newValue) {
    if (Type == newValue) {
      return;
    }
    // Register is left as it is; the event carries its current bit number.
    Type = newValue;
    DomainTemplates.DomainEvents.RaiseWithDeferredCreation<Domain.Events.VariableTypeChangedEvent>(() =>
      new Domain.Events.VariableTypeChangedEvent(newValue, Register.BitNumber, UniqueId));
  }

  public VariableModel DeepClone() {
    // A shallow copy is enough for the fields declared here, because strings, Period and
    // VariableRegister are immutable.
    return (VariableModel)MemberwiseClone();
  }
}

// InterfaceModel (aggregate root #2) - represents a model of the MasterModbus interface (serial port or network adapter)
internal sealed class InterfaceModel : DomainTemplates.Entity<string> {
  public int MaxDeviceCount { get; }
  public string UniqueName { get; }
  public string DisplayName { get; }
  public InterfaceType InterfaceType { get; }

  protected override string GetUniqueAttribute() => UniqueName;

  /// <summary>
  /// DisplayName falls back to the unique name when none is given.
  /// </summary>
  internal InterfaceModel(string uniqueName, int maxDeviceCount, InterfaceType interfaceType, string displayName = null) {
    UniqueName = uniqueName;
    MaxDeviceCount = maxDeviceCount;
    InterfaceType = interfaceType;
    DisplayName = displayName ?? uniqueName;
  }
}

// BindingVariable - value object, a variable abstraction
internal sealed class BindingVariable : DomainTemplates.ValueObject<BindingVariable> {
  public string Name { get; }
  public System.Guid UniqueId { get; }
  public static BindingVariable Empty { get; } = new BindingVariable(Properties.Resources.NotSelected, Guid.Empty);

  internal BindingVariable(string name, System.Guid uniqueId) {
    Name = name;
    UniqueId = uniqueId;
  }

  protected override IEnumerable<object> GetEqualityAttributes() {
    yield return Name;
    yield return UniqueId;
  }

  public override string ToString() => $"{nameof(Name)}={Name}, {nameof(UniqueId)}={UniqueId}";
}

// DeviceAddress - value object
public sealed class DeviceAddress : DomainTemplates.ValueObject<DeviceAddress> {
  /// <summary>
  /// These use the const bounds, which are compile-time values, so they are initialised before
  /// first use.
  /// </summary>
  public static DeviceAddress Minimum { get; } = new DeviceAddress(MinAddress);
  public static DeviceAddress Maximum { get; } = new DeviceAddress(MaxAddress);

  private const int MinAddress = 1;
  private const int MaxAddress = 247;

  public int Value { get; }

  internal DeviceAddress(int value) {
    // Valid Modbus slave addresses run from 1 to 247 inclusive.
    if (value is < MinAddress or > MaxAddress) {
      throw new ArgumentOutOfRangeException(nameof(DeviceAddress));
    }
    Value = value;
  }

  protected override IEnumerable<object> GetEqualityAttributes() {
    yield return Value;
  }

  public bool Equals(string address) {
    // Text that does not parse as an integer never matches, for example "abc" or "".
    if (!int.TryParse(address, out var value)) {
      return false;
    }
    return value == Value;
  }
}

// Period - value object
public sealed class Period : DomainTemplates.ValueObject<Period> {

  public int Value { get; }

  /// <summary>
  /// Set only through the object initialisers in FromValue and AsDisabled.
  /// </summary>
  public bool Disabled { get; private init; }

  internal Period(int value = 100) {
    // Zero is accepted; negative values are rejected here, and FromValue maps them to a disabled
    // period instead.
    if (value < 0) {
      throw new ArgumentOutOfRangeException(nameof(value));
    }
    Value = value;
  }

  internal static Period FromValue(int value) {
    // A disabled period still carries the default Value of 100, for example FromValue(-5) gives
    // Disabled = true and Value = 100.
    return value < 0 ? new Period() { Disabled = true } : new Period(value);
  }
  internal static Period AsDisabled() => new Period() { Disabled = true };
  
  protected override IEnumerable<object> GetEqualityAttributes() {
    // Disabled is part of equality, so a disabled period never equals an enabled period with the
    // same Value.
    yield return Disabled;
    yield return Value;
  }
}

// SlaveDeviceMetaData - meta-data about slave-devices, used for compatibility feature (RTSaveState)
public class SlaveDeviceMetaData : DomainTemplates.Entity<System.Guid> {

  public SlaveDeviceMetaData(System.Guid deviceTemplateId, DateTime creationDateTime) {
    DeviceTemplateId = deviceTemplateId;
    CreationDateTime = creationDateTime;
  }

  public System.Guid DeviceTemplateId { get; }
  public DateTime CreationDateTime { get; }

  /// <summary>
  /// Identity is the template id, so CloneWithNewId produces a different entity that keeps the same
  /// CreationDateTime.
  /// </summary>
  protected override System.Guid GetUniqueAttribute() => DeviceTemplateId;

  public SlaveDeviceMetaData CloneWithNewId() {
    return new SlaveDeviceMetaData(System.Guid.NewGuid(), CreationDateTime);
  }
}

// VariableRegister - this value object provides modbus variable registration
public sealed record VariableRegister {
  // 16 bits number from 0 to 15 provides full range of an register
  internal const int MaxBitNumber = 0x0F;

  // Register, 2 bytes in decimal value ( by default also satisfiess 00 to 0F Modbus Hex value )
  public uint Address { get; }
  // Bit number in register, 2 bytes in decimal
  public uint BitNumber { get; }

  // Primarily we should to set register and its bit on which variable will be mapped for future reading, also
  // This constructor will be able to find out is our variable correct or not correct to the Modbus.
  public VariableRegister(uint register, uint bit, int registerCount, VariableType variableType = VariableType.Long) {
    // The checks run in this order because GetMaxRegister throws NotSupportedException for count
    // and type pairs that the switch below has not already vetted.
    if (variableType == VariableType.Unknown) {
      throw new ArgumentNullException(nameof(variableType));
    }
    // One register holds Long or Boolean, and two registers hold Float or Long.
    if (registerCount switch {
      0 => true,
      1 => variableType is VariableType.Long or VariableType.Boolean,
      2 => variableType is VariableType.Float or VariableType.Long,
      _ => false
    } == false) {
      throw new ArgumentOutOfRangeException(nameof(Count));
    }
    if (register > GetMaxRegister(registerCount, variableType)) {
      throw new ArgumentOutOfRangeException(nameof(Address));
    }
    // The bit limit of 15 applies to every type, not only Boolean.
    if (bit > MaxBitNumber) {
      throw new ArgumentOutOfRangeException(nameof(BitNumber));
    }
    Address = register;
    BitNumber = bit;
    Count = registerCount;
  }

  internal VariableRegister ChangeAddress(uint newAddress, VariableType variableType) =>
    new(newAddress, BitNumber, Count, variableType);
  
  internal VariableRegister ChangeAddress(uint newAddress, int count, VariableType variableType) =>
    new(newAddress, BitNumber, count, variableType);

  internal VariableRegister ChangeBit(uint newBitNumber, VariableType variableType) =>
    new(Address, newBitNumber, Count, variableType);

  internal VariableRegister ChangeCount(int count, VariableType variableType) =>
    new(Address, BitNumber, count, variableType);

  internal VariableRegister ChangeVariableType(VariableType variableType) {
    // Only Boolean keeps its bit number; every other type is reset to bit 0. Count is kept, so
    // Float with a Count of 1 throws.
    var bit = variableType == VariableType.Boolean ? BitNumber : 0;
    return new VariableRegister(Address, bit, Count, variableType);
  }

  internal uint GetMaxRegister(VariableType variableType) => GetMaxRegister(Count, variableType);
  
  internal static uint GetMaxRegister(int count, VariableType variableType) => count switch {
    1 => variableType switch {
        VariableType.Long => 65535,
        VariableType.Boolean => 4095,
        _ => throw new NotSupportedException(),
      },
    2 => 65534,
    _ => throw new NotSupportedException(),
  };

  public int Count { get; }
}

[Serializable]
public class MaximumDeviceCountException : Exception {
  public MaximumDeviceCountException() : base() {
  }
  protected MaximumDeviceCountException(SerializationInfo info, StreamingContext context) : base(info, context) {
  }
}

[Serializable]
public class VariableModelNotFoundException : Exception {
  public VariableModelNotFoundException() : base() {
  }
  public VariableModelNotFoundException(string message) : base(message) {
  }
  public VariableModelNotFoundException(string message, Exception inner) : base(message, inner) {
  }
  protected VariableModelNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {
  }
}

[Serializable]
public class SlaveDeviceModelNotFoundException : Exception {
  public SlaveDeviceModelNotFoundException() : base() {
  }
  protected SlaveDeviceModelNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {
  }
}

public enum VariableType {
  Unknown,
  Boolean,
  Long,
  Float
}

public enum InterfaceType {
  RS485,
  Ethernet
}

public enum ModbusProtocol {
  Rtu,
  Ascii,
  TcpIp
}

// The Modbus read functions 01 to 04
public enum ModbusFunction {
  OxO1,
  OxO2,
  OxO3,
  OxO4
}
