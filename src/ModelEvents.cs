namespace MasterModbus.Domain.Events;

// Event: The name of the variable has been changed
public sealed class VariableNameChangedEvent : DomainTemplates.DomainEvent {
  public string Name { get; }
  /// <summary>
  /// Raised only when the name actually changes.
  /// </summary>
  public System.Guid VariableUniqueId { get; } // unique variable id

  internal VariableNameChangedEvent(string name, Guid variableUniqueId) {
    Name = name;
    VariableUniqueId = variableUniqueId;
  }
}

// Event: Variable comment has been changed
public sealed class VariableCommentChangedEvent : DomainTemplates.DomainEvent {
  public string? Comment { get; }
  public System.Guid VariableUniqueId { get; }

  internal VariableCommentChangedEvent(string? comment, Guid variableUniqueId) {
    Comment = comment;
    VariableUniqueId = variableUniqueId;
  }
}


// Event: Variable register has been changed (address or bit)
public sealed class RegisterChangedEvent : DomainTemplates.DomainEvent {
  /// <summary>
  /// Carries VariableRegister.Address; Count is not included in the event.
  /// </summary>
  public uint Register { get; }
  public uint Bit { get; }
  public VariableType Type { get; }
  public System.Guid VariableUniqueId { get; }

  internal RegisterChangedEvent(uint register, uint bit, VariableType type, Guid variableUniqueId) {
    Register = register;
    Bit = bit;
    Type = type;
    VariableUniqueId = variableUniqueId;
  }
}

// Event: Modbus function was changed
public sealed class ModbusFunctionChangedEvent : DomainTemplates.DomainEvent {
  public ModbusFunction Function { get; }
  public System.Guid VariableUniqueId { get; }

  internal ModbusFunctionChangedEvent(ModbusFunction function, Guid variableUniqueId) {
    Function = function;
    VariableUniqueId = variableUniqueId;
  }
}

// Event: Variable polling period has been changed
public sealed class PeriodChangedEvent : DomainTemplates.DomainEvent {
  /// <summary>
  /// Set to -1 when the period is disabled, otherwise to the period value.
  /// </summary>
  public int Period { get; }
  public System.Guid VariableUniqueId { get; }
  internal PeriodChangedEvent(int period, Guid variableUniqueId) {
    Period = period;
    VariableUniqueId = variableUniqueId;
  }
}

// Event: Variable type has been changed 
public sealed class VariableTypeChangedEvent : DomainTemplates.DomainEvent {
  public VariableType VariableType { get; }
  /// <summary>
  /// The register bit number at the time of the type change, which ChangeType leaves unchanged.
  /// </summary>
  public uint Bit { get; }
  public System.Guid VariableUniqueId { get; }
  internal VariableTypeChangedEvent(VariableType variableType, uint bit, Guid variableUniqueId) {
    VariableType = variableType;
    Bit = bit;
    VariableUniqueId = variableUniqueId;
  }
}

// Event: Due to re-installing the registers of variables, 
// there is a intersection of variables and you need to delete one of the variables from the list
public sealed class VariableAddressIntersectionDiscoveredEvent : DomainTemplates.DomainEvent {
  public List<Guid> IntersectedVariableGuids { get; }
  public VariableAddressIntersectionDiscoveredEvent(IEnumerable<Guid> intersectedVariableGuids) {
    // The ids are copied once here, so later changes to the source sequence do not affect the
    // event.
    IntersectedVariableGuids = intersectedVariableGuids.ToList();
  }
}

// The event indicates that a device has been added
public sealed class SlaveDeviceAddedEvent : DomainTemplates.DomainEvent {
  public System.Guid DeviceUniqueId { get; }
  public string TextTreeNode { get; }
  public string InterfaceDisplayName { get; }
  public int Address { get; }
  public SlaveDeviceAddedEvent(System.Guid deviceUniqueId, string textTreeNode, string interfaceDisplayName,
    int address) {
    DeviceUniqueId = deviceUniqueId;
    TextTreeNode = textTreeNode;
    InterfaceDisplayName = interfaceDisplayName;
    Address = address;
  }
}

// The event indicates that a device has been deleted
public sealed class SlaveDeviceRemovedEvent : DomainTemplates.DomainEvent {
  public System.Guid DeviceUniqueId { get; }
  public SlaveDeviceRemovedEvent(System.Guid deviceUniqueId) {
    DeviceUniqueId = deviceUniqueId;
  }
}
