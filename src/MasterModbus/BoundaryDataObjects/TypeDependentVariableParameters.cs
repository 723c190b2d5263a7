/*
 * Type and Modbus function returned by IOutputAdapter.ChangeVariableType;
 * ValidateAddressIntersectingByTypeProcessor writes both back into its result.
 */
using MasterModbus.Domain;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public sealed class TypeDependentVariableParameters
    {
        public TypeDependentVariableParameters(VariableType type, ModbusFunction function)
        {
            Type = type;
            Function = function;
        }

        public VariableType Type { get; }

        public ModbusFunction Function { get; }
    }
}
