/*
 * Chain step that, after the wrapped processor yields a register, register count, bit and
 * function, marks the device as modified and hands those values, with the command's type, to the
 * output adapter's ChangeVariableRegister.
 */
using System;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;

namespace MasterModbus.Application.Variables
{
    public sealed class ValidateVariableAddressIntersectingProcessor : IValidateValueProcessor
    {
        private readonly IValidateValueProcessor _next;
        private readonly ISlaveDeviceRepository _deviceRepository;
        private readonly IOutputAdapter _outputAdapter;

        public ValidateVariableAddressIntersectingProcessor(
            ISlaveDeviceRepository deviceRepository,
            IOutputAdapter outputAdapter,
            IValidateValueProcessor next)
        {
            _deviceRepository = deviceRepository;
            _outputAdapter = outputAdapter;
            _next = next ?? throw new ArgumentNullException(nameof(next));
        }

        public ChangeValueCommandResult Handle(
            ChangeValueCommandWithVariableModel command)
        {
            var result = _next.Handle(command);

            // If any of the four is null, the device is neither marked nor notified and the result
            // passes through.
            if (result.Register == null || result.Bit == null || result.Function == null 
                || result.RegisterCount == null)
                return result;

            // The flag is set before the adapter call, so the device already counts as modified
            // even if that call throws.
            _deviceRepository
                .LoadByUniqueId(command.DeviceUid)
                .IsModified = true;

            // Packs the resolved values into VariableValidatingData, taking the type from the
            // command rather than from the result.
            _outputAdapter.ChangeVariableRegister(
                new VariableValidatingData(
                    result.Register.Value,
                    result.RegisterCount.Value,
                    result.Bit.Value, 
                    result.Function.Value,
                    command.Type),
                command.VariableUid,
                command.DeviceUid);

            return result;
        }
    }
}
