/*
 * Flat, mostly read-only snapshot of a slave device's settings carried across the application
 * boundary: identity, interface, Modbus address and protocol, IP endpoint, status and poll
 * variable bindings, byte and register order flags, group-request settings, timeout, variable ids,
 * template metadata and name affixes. The constructor only copies its arguments and checks none of
 * them. FromModel builds one from a SlaveDeviceModel field by field.
 */
using System;
using System.Linq;
using System.Net;
using MasterModbus.Domain;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public sealed class SlaveDeviceData
    {
        public SlaveDeviceData(
            Guid uniqueId,
            string name,
            InterfaceType interfaceType,
            string interfaceName,
            int address,
            string comment,
            int attemptCount, 
            ModbusProtocol protocol,
            IPAddress ipAddress, 
            uint port, 
            Guid statusVariableUId, 
            Guid pollVariableUId, 
            bool isElderByteForward, 
            bool isElderRegisterForward, 
            bool useGroupRequests, 
            ushort registersPerRequestCount, 
            int responseTimeout, 
            Guid[] variables,
            DeviceTemplateMetaData metaData, 
            string variableNamesPrefix,
            string variableNamesPostfix)
        {
            UniqueId = uniqueId;
            Name = name;
            InterfaceType = interfaceType;
            InterfaceName = interfaceName;
            Address = address;
            Comment = comment;
            AttemptCount = attemptCount;
            Protocol = protocol;
            IpAddress = ipAddress;
            Port = port;
            StatusVariableUId = statusVariableUId;
            PollVariableUId = pollVariableUId;
            IsElderByteForward = isElderByteForward;
            IsElderRegisterForward = isElderRegisterForward;
            UseGroupRequests = useGroupRequests;
            RegistersPerRequestCount = registersPerRequestCount;
            ResponseTimeout = responseTimeout;
            Variables = variables;
            MetaData = metaData;
            VariableNamesPrefix = variableNamesPrefix;
            VariableNamesPostfix = variableNamesPostfix;
        }

        public Guid UniqueId { get; }

        public string Name { get; }

        public InterfaceType InterfaceType { get; }

        public string InterfaceName { get; }

        public int Address { get; }

        public string Comment { get; }

        public int AttemptCount { get; }

        public ModbusProtocol Protocol { get; }

        public IPAddress IpAddress { get; }

        public uint Port { get; }

        public Guid StatusVariableUId { get; }

        public Guid PollVariableUId { get; }

        public bool IsElderByteForward { get; }
        
        public bool IsElderRegisterForward { get; }
        
        /// <summary>
        /// Unlike most properties this one has a public setter, so a holder of the snapshot can
        /// change it after construction; RegistersPerRequestCount below is the same.
        /// </summary>
        public bool UseGroupRequests { get; set; }
        
        public ushort RegistersPerRequestCount { get; set; }

        public int ResponseTimeout { get; }

        /// <summary>
        /// Unique ids of the device's variables; FromModel copies them from GetAllVariables into a
        /// new array, so later changes to the model's list do not show here.
        /// </summary>
        public Guid[] Variables { get; }

        /// <summary>
        /// FromModel always fills this with a new DeviceTemplateMetaData built from the model's
        /// template id and creation time.
        /// </summary>
        public DeviceTemplateMetaData? MetaData { get; }

        public string VariableNamesPrefix { get; }

        public string VariableNamesPostfix { get; }

        /// <summary>
        /// Maps a domain SlaveDeviceModel to this snapshot, reading the model's Address through
        /// .Value and copying its metadata into a new object rather than sharing it. Being
        /// internal, only code in this assembly can build a snapshot straight from the model.
        /// </summary>
        internal static SlaveDeviceData FromModel(SlaveDeviceModel model)
        {
            return new SlaveDeviceData(
                model.UniqueId,
                model.Name,
                model.InterfaceType,
                model.InterfaceName,
                model.Address.Value,
                model.Comment,
                model.AttemptCount,
                model.Protocol,
                model.IpAddress,
                model.Port,
                model.StatusVariableUId,
                model.PollVariableUId,
                model.IsElderByteForward,
                model.IsElderRegisterForward,
                model.UseGroupRequests,
                model.RegistersPerRequestCount,
                model.ResponseTimeout,
                model.GetAllVariables().ToArray(),
                new DeviceTemplateMetaData(
                    model.MetaData.DeviceTemplateId,
                    model.MetaData.CreationDateTime),
                model.VariableNamesPrefix,
                model.VariableNamesPostfix);
        }
    }
}
