/*
 * Chain step that checks the requested register count against the command's variable type and
 * records the count in the result. The wrapped processor is optional; without one, a new result
 * holding only the count is returned.
 */
using System;
using MasterModbus.Domain;
using MasterModbus.Properties;

namespace MasterModbus.Application.Variables
{
    public sealed class ValidateRegisterCountProcessor : IValidateValueProcessor
    {
        private readonly IValidateValueProcessor _next;

        public ValidateRegisterCountProcessor(IValidateValueProcessor next = null)
        {
            _next = next;
        }

        public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
        {
            // Runs the wrapped step first, if there is one, so its result can then be stamped with
            // the count.
            var result = _next?.Handle(command);

            var count = command.RegisterCount;
            var variableType = command.Type;

            // Allowed pairs: count 0 with any type, count 1 with Long or Boolean, count 2 with
            // Float or Long. Float with count 1, for instance, jumps to default and throws.
            switch (count)
            {
                case 0:
                    break;

                case 1:
                    if (variableType == VariableType.Long || variableType == VariableType.Boolean)
                        break;

                    goto default;

                case 2:
                    if (variableType == VariableType.Float || variableType == VariableType.Long)
                        break;

                    goto default;

                default:
                    // The upper bound in this message comes from the variable's stored register
                    // count and type, not from the requested ones.
                    throw new InvalidOperationException(string.Format(
                        Resources.RegisterRange, 0, GetMaxRegister(command.Variable.Register.Count, command.Variable.Type)));
            }

            if(result != null)
                result.RegisterCount = command.RegisterCount;
            
            return result ?? new ChangeValueCommandResult {RegisterCount = command.RegisterCount};
        }

        /// <summary>
        /// Count 1 gives 65535 for Long and 4095 for Boolean, count 2 gives 65534; any other pair
        /// throws NotSupportedException.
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

            throw new NotSupportedException();
        }
    }
}
