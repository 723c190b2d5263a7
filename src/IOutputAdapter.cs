/*
 * Port through which the application layer pushes variable and device changes outward and asks for
 * variable lookups and selection. Most variable members take both the variable's and its device's
 * unique ids so the receiver can locate each. The validation processors here call
 * NotifyOnVariableNameChanging, ChangeVariableRegister and ChangeVariableType once their own
 * checks pass.
 */
using System;
using System.Collections.Generic;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;

namespace MasterModbus.Application
{
    public interface IOutputAdapter
    {
        BindingVariableData GetVariableByUniqueId(Guid variableUniqueId);

        /// <summary>
        /// Takes the currently bound variable's id and criteria, such as BindingTypeCriteriaData or
        /// VariableTypeCriteriaData, that narrow the choice.
        /// </summary>
        BindingVariableData SelectVariable(
            Guid currentVariableId,
            IEnumerable<BaseCriteriaData> baseCriteriaData);

        void ChangeVariableRegister(
            VariableValidatingData variableData,
            Guid variableUniqueId,
            Guid deviceUniqueId);

        /// <summary>
        /// The one change notification that returns data:
        /// ValidateAddressIntersectingByTypeProcessor copies the returned type and function into
        /// its result, so the receiver can adjust both.
        /// </summary>
        TypeDependentVariableParameters ChangeVariableType(
            VariableType type,
            uint register,
            int registerCount,
            uint bit,
            ModbusFunction function,
            Guid variableUniqueId,
            Guid deviceUniqueId);

        void NotifyOnVariableNameChanging(
            string name,
            Guid variableUniqueId,
            Guid deviceUniqueId);

        void NotifyOnVariablePeriodChanging(
            int period,
            Guid variableUniqueId,
            Guid deviceUniqueId);

        void NotifyOnVariableAsCommandChanging(
            Guid oldValue,
            Guid newValue,
            Guid variableUniqueId,
            Guid deviceUniqueId);

        void NotifyOnVariableCommentChanging(
            string comment,
            Guid variableUniqueId,
            Guid deviceUniqueId);

        void NotifyOnVariableByChanging(bool byChanging, Guid variableUniqueId, Guid deviceUniqueId);

        void AddVariable(VariableModelData variable, Guid deviceUniqueId);

        void RemoveVariableByUniqueId(Guid variableUniqueId, Guid deviceUniqueId);

        void UpdateSlaveDevice(SlaveDeviceData slaveDevice);

        void AddNewSlaveDevice(SlaveDeviceData slaveDeviceData);

        void AddNewSlaveDeviceFromTemplate(
            SlaveDeviceData slaveDeviceData,
            IEnumerable<VariableModelData> variables);

        void RemoveSlaveDeviceByUniqueId(Guid slaveDeviceUniqueId);

        IEnumerable<InterfaceDescriptionData> GetInterfaceDescriptions();
    }
}
