/*
 * Entry point for editing a device's variables: adding, removing and reading them, and changing
 * each field. Setters that need checking take a ChangeValueCommand together with the
 * IValidateValueProcessor chain that should check it, so the caller chooses which checks run;
 * period, comment, command binding and write-on-change are set directly with typed values.
 */
using System;
using System.Collections.Generic;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Application.Variables;

namespace MasterModbus.Application
{
    public interface IVariableComponent
    {
        VariableModelData AddNewVariableToDevice(Guid deviceUniqueId);

        void AddVariableToDevice(VariableModelData data, Guid deviceUniqueId);

        void RemoveVariableFromDeviceByUniqueId(Guid variableUniqueId, Guid deviceUniqueId);

        IEnumerable<VariableModelData> GetDeviceVariables(Guid deviceUniqueId);

        VariableModelData GetVariable(Guid variableUniqueId);

        string GetVariableNameAsCommand(Guid variableAsCommandUId);

        /// <summary>
        /// The processor is an argument, so each call can use its own chain, such as
        /// ValidateVariableNameProcessor for names and the register and bit range processors for
        /// registers.
        /// </summary>
        void SetVariableName(
            ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor);

        void SetVariableType(
            ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor);

        void SetVariableRegister(
            ChangeValueCommand changeValueCommand, 
            IValidateValueProcessor validateValueProcessor);

        void SetModbusFunction(
            ChangeValueCommand changeValueCommand, 
            IValidateValueProcessor validateValueProcessor);

        void SetVariableBit(
            ChangeValueCommand changeValueCommand, 
            IValidateValueProcessor validateValueProcessor);

        void SetVariableRegisterCount(
            ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor);

        void ChangePollingPeriod(int period, Guid variableUniqueId, Guid deviceUniqueId);

        void DisablePollingPeriod(Guid variableUniqueId, Guid deviceUniqueId);

        string SelectVariableAsCommand(Guid variableUniqueId, Guid deviceUniqueId);

        void SetVariableComment(string comment, Guid variableUniqueId, Guid deviceUniqueId);

        void SetWritingByChanging(bool byChanging, Guid variableUniqueId, Guid deviceUniqueId);

        /// <summary>
        /// The Parse methods take untyped input and return the number the setters use;
        /// ParseRegister also receives the variable's id.
        /// </summary>
        uint ParseRegister(object register, Guid variableGuid);
        
        uint ParseBit(object bit);
        
        int ParsePeriod(object period);
    }
}
