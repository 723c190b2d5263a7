/*
 * Entry point for creating, editing and removing slave devices, each addressed by its unique id.
 * New devices are created for a given interface, or added from an existing SlaveDeviceData such as
 * one taken from a template. Each setter changes one setting; GetSlaveDeviceDataByGuid returns the
 * device's current state as a snapshot.
 */
using System;
using MasterModbus.Domain;
using Jalmenex.ExternalInterfaces;
using MasterModbus.Application.BoundaryDataObjects;

namespace MasterModbus.Application
{
    public interface ISlaveDevicesComponent
    {
        SlaveDeviceData AddNewSlaveDevice(
            string interfaceName, 
            InterfaceType interfaceType, 
            string interfaceDisplayName);

        void AddDeviceFromData(SlaveDeviceData data);

        void SetDeviceName(string name, Guid deviceUniqueId);

        void SetProtocol(ModbusProtocol protocol, Guid deviceUniqueGuid);

        IModelInfo GetModelInfoByUniqueId(Guid deviceUniqueId);

        /// <summary>
        /// The address, interface, IP address and port setters each also take the other connection
        /// fields as raw strings, so the changed value can be checked together with the rest of the
        /// connection; the address here may be null.
        /// </summary>
        void SetAddress(
            string? address, 
            InterfaceType interfaceType, 
            string interfaceName, 
            string ipAddress, 
            string port, 
            Guid deviceUniqueGuid);

        void SetInterfaceName(
            string interfaceName, 
            string interfaceDisplayName, 
            InterfaceType interfaceType, 
            string address, 
            string ipAddress, 
            string port, 
            Guid deviceUniqueId);

        void SetAttemptCount(int attemptCount, Guid deviceUniqueId);
        
        void SetResponseTimeout(int timeout, Guid deviceUniqueId);
        
        void SetIpAddress(
            string ipAddress, 
            string interfaceName, 
            InterfaceType interfaceType, 
            string address, 
            string port, 
            Guid deviceUniqueId);

        void SetPort(
            string port, 
            string interfaceName, 
            InterfaceType interfaceType, 
            string address, 
            string ipAddress, 
            Guid deviceUniqueId);

        void SetComment(string comment, Guid deviceUniqueId);
        
        void SetElderRegisterForward(bool value, Guid deviceUniqueId);
        
        void SetElderByteForward(bool value, Guid deviceUniqueId);

        void SetUseGroupRequests(bool value, Guid deviceUniqueId);

        void SetRegistersPerRequestCount(ushort value, Guid deviceUniqueId);

        void RemoveDeviceByUniqueId(Guid deviceUniqueId);

        SlaveDeviceData GetSlaveDeviceDataByGuid(Guid deviceGuid);

        /// <summary>
        /// Status and poll variable selection return a string, while GetBindingVariable returns the
        /// id and name of one variable.
        /// </summary>
        string SelectStatusVariable(Guid deviceUniqueId);

        string SelectPollVariable(Guid deviceUniqueId);

        BindingVariableData GetBindingVariable(Guid variableUId);
    }
}
