/*
 * Immutable bundle of a variable's resolved register, register count, bit, Modbus function and
 * type, which ValidateVariableAddressIntersectingProcessor passes to
 * IOutputAdapter.ChangeVariableRegister once all of them are known. The constructor checks none of
 * these values.
 */
using MasterModbus.Domain;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public class VariableValidatingData
    {
        public VariableValidatingData(
            uint register, 
            int registerCount,
            uint bit, 
            ModbusFunction function, 
            VariableType variableType)
        {
            Register = register;
            RegisterCount = registerCount;
            Bit = bit;
            Function = function;
            VariableType = variableType;
        }

        public uint Register { get; }

        public int RegisterCount { get; }

        public uint Bit { get; }

        public ModbusFunction Function { get; }

        public VariableType VariableType { get; }
    }
}
