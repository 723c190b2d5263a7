/*
 * Chain step that lets the wrapped processor produce the bit first, then refuses a bit number
 * above 15.
 */
using System;
using MasterModbus.Domain;
using MasterModbus.Properties;

namespace MasterModbus.Application.Variables
{
    public sealed class ValidateBitRangeProcessor : IValidateValueProcessor
    {
        private const int MaxBitNumber = 15;

        private readonly IValidateValueProcessor _next;

        public ValidateBitRangeProcessor(IValidateValueProcessor parseProcessor)
        {
            _next = parseProcessor;
        }

        public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
        {
            var result = _next.Handle(command);

            // A result without a bit has nothing to check here and passes through.
            if (result.Bit == null)
                return result;

            // Bit is unsigned, so the allowed range is 0 to 15; a bit of 16 throws with a message
            // formatted from those two bounds.
            if (result.Bit.Value > MaxBitNumber)
                throw new InvalidOperationException(string.Format(
                    Resources.BitRange, 0, MaxBitNumber));

            return result;
        }
    }
}
