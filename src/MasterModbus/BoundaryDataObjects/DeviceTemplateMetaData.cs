/*
 * Immutable record of which template a device came from and when that template was created;
 * SlaveDeviceData.FromModel fills it from the model.
 */
using System;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public sealed class DeviceTemplateMetaData
    {
        public DeviceTemplateMetaData(Guid deviceTemplateId, DateTime creationDateTime)
        {
            DeviceTemplateId = deviceTemplateId;
            CreationDateTime = creationDateTime;
        }

        public Guid DeviceTemplateId { get; }

        public DateTime CreationDateTime { get; }
    }
}
