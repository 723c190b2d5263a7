/*
 * Immutable description of a communication interface: its internal name, its display name, its
 * type and a device limit that stays -1 when the constructor is not given one.
 */
using MasterModbus.Domain;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public sealed class InterfaceDescriptionData
    {
        public InterfaceDescriptionData(string name, string displayName, InterfaceType interfaceType, int maxDeviceCount = -1)
        {
            Name = name;
            DisplayName = displayName;
            InterfaceType = interfaceType;
            MaxDeviceCount = maxDeviceCount;
        }

        public int MaxDeviceCount { get; }

        public string DisplayName { get; }

        public string Name { get; }

        public InterfaceType InterfaceType { get; }
    }
}
