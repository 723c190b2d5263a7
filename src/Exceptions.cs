using System.Runtime.Serialization;

namespace MasterModbus.Domain.Exceptions;

// An exception that shows an error when trying to add the same device, classified by their physical address
[Serializable]
public class DeviceWithThisAddressExistAlreadyException : Exception {
  public DeviceWithThisAddressExistAlreadyException() : base() {
  }
  public DeviceWithThisAddressExistAlreadyException(string message) : base(message) {
  }
  public DeviceWithThisAddressExistAlreadyException(string message, Exception inner) : base(message, inner) {
  }
  /// <summary>
  /// Serialization constructor for the [Serializable] pattern, so the exception can be rebuilt when
  /// deserialized; the other exception types here keep the same constructor for the same reason.
  /// </summary>
  protected DeviceWithThisAddressExistAlreadyException(SerializationInfo info, StreamingContext context) : base(info, context) {
  }
}

// An exception that shows an error when trying to find a nonexistent interface.
[Serializable]
public class InterfaceNotFoundException : Exception {
  public InterfaceNotFoundException() : base() {
  }
  public InterfaceNotFoundException(string message) : base(message) {
  }
  public InterfaceNotFoundException(string message, Exception inner) : base(message, inner) {
  }
  protected InterfaceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {
  }
}

// Exception shows that this function is not supported
[Serializable]
public class ModbusFunctionNotSupportedException : Exception {
  public ModbusFunctionNotSupportedException() : base() {
  }
  public ModbusFunctionNotSupportedException(string message) : base(message) {
  }
  public ModbusFunctionNotSupportedException(string message, Exception inner) : base(message, inner) {
  }
  protected ModbusFunctionNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) {
  }
}

// An exception that appears during register out of allocated range during read or write operation for modbus protocol
[Serializable]
public class RegisterOutOfRangeException : Exception {
  public RegisterOutOfRangeException() : base() {
  }
  public RegisterOutOfRangeException(string message) : base(message) {
  }
  /// <summary>
  /// Only message-less and message constructors exist here, so no inner exception can be attached.
  /// </summary>
  protected RegisterOutOfRangeException(SerializationInfo info, StreamingContext context) : base(info, context) {
  }
}
