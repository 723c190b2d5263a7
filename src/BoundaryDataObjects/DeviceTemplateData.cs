/*
 * Immutable device template: one slave device's settings together with the variables that belong
 * to it, as saved to and loaded from files by the template services.
 */
using System.Collections.Generic;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public sealed class DeviceTemplateData
    {
        public DeviceTemplateData(
            SlaveDeviceData deviceData,
            IReadOnlyList<VariableModelData> variables)
        {
            DeviceData = deviceData;
            Variables = variables;
        }

        public SlaveDeviceData DeviceData { get; }
        
        public IReadOnlyList<VariableModelData> Variables { get; }
    }
}
