/*
 * Stores, finds and removes slave device models, looked up by device id, by the id of one of its
 * variables, or by interface name.
 */
using System;
using System.Collections.Generic;

namespace MasterModbus.Domain
{
    public interface ISlaveDeviceRepository
    {
        void Store(SlaveDeviceModel model);

        SlaveDeviceModel LoadByUniqueId(Guid uniqueId);

        SlaveDeviceModel LoadByVariableUniqueId(Guid variableModelUId);

        IEnumerable<SlaveDeviceModel> LoadAll();

        IEnumerable<SlaveDeviceModel> LoadByInterfaceName(string interfaceName);
        
        void Remove(Guid uniqueGuid);
    }
}
