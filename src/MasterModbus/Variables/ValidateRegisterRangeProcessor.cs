/*
 * Chain step that takes the register produced by the required wrapped processor and refuses it
 * when it exceeds the highest register allowed for the command's register count and type.
 */
using System;
using MasterModbus.Domain;
using MasterModbus.Properties;

namespace MasterModbus.Application.Variables
{
    public sealed class ValidateRegisterRangeProcessor : IValidateValueProcessor
    {
        private readonly IValidateValueProcessor _next;

        public ValidateRegisterRangeProcessor(IValidateValueProcessor parseProcessor)
        {
            _next = parseProcessor ?? throw new ArgumentNullException(nameof(parseProcessor));
        }

        public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
        {
            var result = _next.Handle(command);
            // A missing register throws here, while the other steps pass a null value through.
            if (result.Register == null)
                throw new InvalidOperationException();

            // Count 1 with Boolean allows up to 4095, so register 5000 throws; count 2 allows up
            // to 65534.
            if (result.Register > GetMaxRegister(command.RegisterCount, command.Type))
                throw new InvalidOperationException(string.Format(
                    Resources.RegisterRange, 0, GetMaxRegister(command.RegisterCount, command.Type)));

            return result;
        }

        /// <summary>
        /// Count 1 gives 65535 for Long and 4095 for Boolean; count 2 gives 65534 for any type.
        /// </summary>
        private static uint GetMaxRegister(int count, VariableType variableType)
        {
            switch (count)
            {
                case 1:
                {
                    if (variableType == VariableType.Long)
                        return 65535;

                    if (variableType == VariableType.Boolean)
                        return 4095;

                    break;
                }

                case 2:
                    return 65534;
            }

            // A count that the type doesn't allow sets no highest register: ValidateRegisterCountProcessor refuses it.
            return uint.MaxValue;
        }
    }
}
