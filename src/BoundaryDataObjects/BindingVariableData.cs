/*
 * Immutable pair of a variable's unique id and name, returned by IOutputAdapter and
 * ISlaveDevicesComponent when one variable is looked up or selected.
 */
using System;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public class BindingVariableData
    {
        public BindingVariableData(Guid variableUniqueId, string variableName)
        {
            VariableUniqueId = variableUniqueId;
            VariableName = variableName;
        }

        public Guid VariableUniqueId { get; }
        public string VariableName { get; }
    }
}
