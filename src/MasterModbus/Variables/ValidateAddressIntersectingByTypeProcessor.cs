/*
 * Chain step that, once the wrapped processor has produced a register, register count, bit and
 * function, asks the output adapter to apply the command's variable type to them and takes back
 * the type and function the adapter returns. Both dependencies are required and checked for null
 * in the constructor.
 */
using System;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;

namespace MasterModbus.Application.Variables
{
    public sealed class ValidateAddressIntersectingByTypeProcessor : IValidateValueProcessor
    {
        private readonly IOutputAdapter _outputAdapter;
        private readonly IValidateValueProcessor _next;

        public ValidateAddressIntersectingByTypeProcessor(
            IOutputAdapter outputAdapter,
            IValidateValueProcessor next)
        {
            _outputAdapter = outputAdapter ?? throw new ArgumentNullException(nameof(outputAdapter));
            _next = next ?? throw new ArgumentNullException(nameof(next));
        }

        public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
        {
            var result = _next.Handle(command);

            // If any of the four is null, the adapter is not called and the result is returned as
            // the wrapped step left it.
            if (result.Register == null || result.Bit == null || result.Function == null
                || result.RegisterCount == null)
                return result;

            var changingData = _outputAdapter.ChangeVariableType(
                command.Type,
                result.Register.Value,
                result.RegisterCount.Value,
                result.Bit.Value,
                result.Function.Value,
                command.VariableUid,
                command.DeviceUid);

            // Overwrites the result's type and function with the adapter's answer, so code after
            // this step sees the adapter's values rather than command.Type.
            result.VariableType = changingData.Type;
            result.Function = changingData.Function;

            return result;
        }
    }
}
