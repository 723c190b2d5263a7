/*
 * Applies single-field changes to a variable that come from outside the variable editor, each
 * addressed by the variable's and its device's unique ids. Register and register count can be set
 * together through UpdateVariableRegister or one at a time.
 */
using System;
using MasterModbus.Domain;

namespace MasterModbus.Application
{
    public interface IUpdateVariableByRemoteService
    {
        void UpdateVariableName(string name, Guid variableUniqueId, Guid deviceUniqueId);

        void UpdateVariableType(VariableType type, Guid variableGuid, Guid deviceGuid);

        void UpdateVariableRegister(
            uint register, 
            int registerCount,
            Guid variableUniqueId,
            Guid deviceUniqueId);

        void UpdateVariableFunction(ModbusFunction function, Guid variableUniqueId, Guid deviceUniqueId);

        void UpdateVariableBit(uint bit, Guid variableUniqueId, Guid deviceUniqueId);

        void UpdateVariableAddress(uint address, Guid variableUniqueId, Guid deviceUniqueId);

        void UpdateVariableRegisterCount(int registerCount, Guid variableUniqueId, Guid deviceUniqueId);
    }
}
