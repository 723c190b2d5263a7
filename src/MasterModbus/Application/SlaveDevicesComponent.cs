/*
 * Creates, edits and removes slave device models held in a repository, and applies remote edits to
 * their variables. Each device setter loads the model by unique id, changes it and sets
 * IsModified; most also push a fresh SlaveDeviceData snapshot to the host adapter. Address,
 * interface, IP and port edits share one path: GetChangedProperties builds a flag set, a
 * duplicate-identity check runs, then UpdateDeviceByChangedProperties parses and assigns only the
 * flagged fields and notifies the host. The second class wraps each variable change in a
 * short-lived domain event handler, so a matching change event raised during the edit marks the
 * owning device as modified.
 */
using MasterModbus.Domain;
using MasterModbus.Domain.Events;
using MasterModbus.Domain.Exceptions;
using DeviceAddress = MasterModbus.Domain.DeviceAddress;
using DeviceAddressException = MasterModbus.Application.Exceptions.DeviceAddressException;
using DevicePortException = MasterModbus.Application.Exceptions.DevicePortException;
using InterfaceType = MasterModbus.Domain.InterfaceType;
using VariableType = MasterModbus.Domain.VariableType;

using MasterModbus.Application.BoundaryDataObjects;
using System.Net;
using DomainTemplates;
using Jalmenex.ExternalInterfaces;

namespace MasterModbus.Application
{
    /// <summary>
    /// Application-side entry point for device edits, with no state of its own beyond its
    /// collaborators; the repository's stored models carry all state between calls.
    /// </summary>
    internal sealed class SlaveDevicesComponent : ISlaveDevicesComponent
    {
        private readonly ISlaveDeviceRepository _slaveDeviceRepository;
        /// <summary>
        /// Built in the constructor over the full DeviceAddress.Minimum..Maximum range and the same
        /// repository instance, so its notion of a free address matches the devices this component
        /// stores.
        /// </summary>
        private readonly GetFirstAvailableDeviceAddressService _availableDeviceAddressService;

        /// <summary>
        /// Receives a SlaveDeviceData snapshot after each change so the host view stays in step
        /// with the repository model.
        /// </summary>
        private readonly IOutputAdapter _hostAdapter;

        private readonly IVariableModelRepository _variableModelRepository;

        private readonly IGetInterfaceService _getInterfaceService;
        

        public SlaveDevicesComponent(ISlaveDeviceRepository slaveDeviceRepository, IOutputAdapter hostAdapter,
            IVariableModelRepository variableModelRepository, IGetInterfaceService getInterfaceService)
        {
            _slaveDeviceRepository = slaveDeviceRepository;
            // Only the host adapter is checked here; the constructor fails at once when it is
            // null.
            _hostAdapter = hostAdapter ?? throw new ArgumentNullException(nameof(hostAdapter));
            _variableModelRepository = variableModelRepository;
            _availableDeviceAddressService = new GetFirstAvailableDeviceAddressService(DeviceAddress.Minimum, DeviceAddress.Maximum, _slaveDeviceRepository);
            _getInterfaceService = getInterfaceService;
        }

        /// <summary>
        /// Builds a new device with a generated name and the first free address on the interface,
        /// stores it, tells the host, then raises SlaveDeviceAddedEvent. The display name is used
        /// only for the event and is not kept on the model.
        /// </summary>
        public SlaveDeviceData AddNewSlaveDevice(string interfaceName, InterfaceType interfaceType, string interfaceDisplayName)
        {
            // Checked before any repository work so a null name cannot reach the name or address
            // lookup.
            if (interfaceName == null)
            {
                throw new ArgumentNullException(nameof(interfaceName));
            }

            var getIndexedNameService = new GetIndexedNameService();

            // Names of every stored device, on all interfaces, are passed so the generated name is
            // unique across the whole repository.
            var names = _slaveDeviceRepository.LoadAll().Select(sdm => sdm.Name);

            // The indexed name starts from index 1 and is built from the resource base name,
            // skipping indexes already taken by the names above.
            var deviceName = getIndexedNameService.GetWithStartIndex(1, names, Properties.Resources.DeviceName);

            // Address allocation is per interface: two devices on different interfaces may receive
            // the same address.
            var address = _availableDeviceAddressService.GetByInterface(interfaceName);

            // The first argument fills the slot that CreateDeviceModel copies from
            // MetaData.DeviceTemplateId; here it is a fresh Guid, separate from the device's own
            // UniqueId created on the next line.
            var metaData = new SlaveDeviceMetaData(Guid.NewGuid(), DateTime.Now);
            // Created with no variable models; variables are attached later.
            var deviceModel = new SlaveDeviceModel(Guid.NewGuid(), deviceName, interfaceName, interfaceType, address, null, metaData);
            // Marked before Store so the repository receives the model already flagged as new.
            deviceModel.MarkAsNew();
            _slaveDeviceRepository.Store(deviceModel);

            var deviceData = SlaveDeviceData.FromModel(deviceModel);

            _hostAdapter.AddNewSlaveDevice(deviceData);

            // Raised last, after the model is stored and the host is told, so handlers can already
            // load the device by its id.
            DomainEvents.Raise(new SlaveDeviceAddedEvent(deviceData.UniqueId, deviceName, interfaceDisplayName, deviceData.Address));

            return deviceData;
        }

        /// <summary>
        /// Same pattern as the other simple setters: load by id, assign, set IsModified, push a
        /// snapshot to the host. No uniqueness check is made on the name.
        /// </summary>
        public void SetDeviceName(string name, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.Name = name;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        public void SetProtocol(ModbusProtocol protocol, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.Protocol = protocol;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        /// <summary>
        /// Returns the stored model itself, exposed only through IModelInfo.
        /// </summary>
        public IModelInfo GetModelInfoByUniqueId(Guid deviceUniqueId)
        {
            return _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
        }

        /// <summary>
        /// Rebuilds a model from boundary data and stores it. Unlike AddNewSlaveDevice it does not
        /// mark the model as new, notify the host, raise an event or check for duplicates.
        /// </summary>
        public void AddDeviceFromData(SlaveDeviceData data)
        {
            var model = CreateDeviceModel(data);
            _slaveDeviceRepository.Store(model);
        }

        /// <summary>
        /// Copies every field of the boundary data into a new model, keeping the given UniqueId,
        /// template id and creation time rather than generating new ones.
        /// </summary>
        private static SlaveDeviceModel CreateDeviceModel(SlaveDeviceData data)
        {
            var metaData = new SlaveDeviceMetaData(data.MetaData.DeviceTemplateId,
                data.MetaData.CreationDateTime);

            var deviceModel = new SlaveDeviceModel(data.UniqueId, data.Name, data.InterfaceName,
                data.InterfaceType, new DeviceAddress(data.Address),
                variableModels: null, metaData)
            {
                Comment = data.Comment,
                AttemptCount = data.AttemptCount,
                Protocol = data.Protocol,
                IpAddress = data.IpAddress,
                Port = data.Port,
                StatusVariableUId = data.StatusVariableUId,
                PollVariableUId = data.PollVariableUId,
                IsElderByteForward = data.IsElderByteForward,
                IsElderRegisterForward = data.IsElderRegisterForward,
                ResponseTimeout = data.ResponseTimeout,
                UseGroupRequests = data.UseGroupRequests,
                RegistersPerRequestCount = data.RegistersPerRequestCount,
                VariableNamesPrefix = data.VariableNamesPrefix,
                VariableNamesPostfix = data.VariableNamesPostfix
            };

            return deviceModel;
        }

        /// <summary>
        /// Throws DeviceWithThisAddressExistAlreadyException when another device, excluded by
        /// UniqueId, on the same interface has the same identity. For RS485 identity is the
        /// address; for Ethernet it is address, IP and port together. Any other interface type
        /// throws ArgumentOutOfRangeException before the message callback can run.
        /// </summary>
        private void EnforceSameDeviceInvariant(InterfaceType interfaceType, string interfaceName, string address,
            string ipAddress, string port, Guid deviceUniqueId, Func<string, string> getMessageOnDuplicate)
        {
            // SingleOrDefault throws InvalidOperationException if two or more stored devices
            // already match, rather than returning one of them.
            var deviceWithSameIdentity = interfaceType switch
            {
                InterfaceType.RS485 => _slaveDeviceRepository.LoadByInterfaceName(interfaceName)
                    .SingleOrDefault(d => d.UniqueId != deviceUniqueId
                                       && d.Address.Equals(address)),

                InterfaceType.Ethernet => _slaveDeviceRepository.LoadByInterfaceName(interfaceName)
                    .SingleOrDefault(d => d.UniqueId != deviceUniqueId
                                       && d.Address.Equals(address)
                                       && IPAddress.TryParse(ipAddress, out IPAddress ipAddr)
                                       && d.IpAddress.Equals(ipAddr)
                                       && port.Equals(d.Port.ToString())),
                _ => throw new ArgumentOutOfRangeException(nameof(interfaceType), interfaceType, null)
            };

            if (deviceWithSameIdentity != null)
            {
                // The callback receives the conflicting device's name and builds the
                // caller-specific message.
                throw new DeviceWithThisAddressExistAlreadyException(getMessageOnDuplicate.Invoke(deviceWithSameIdentity.Name));
            }
        }

        /// <summary>
        /// Powers of two so several changes combine into one value with |, for example
        /// InterfaceName plus Port gives 9.
        /// </summary>
        [Flags]
        private enum ChangedProperties { None = 0, InterfaceName = 1, Address = 2, IpAddress = 4, Port = 8, InterfaceType = 16 }

        /// <summary>
        /// Compares each input with the stored value in text form, so inputs that parse to the same
        /// value but are written differently still count as changed. Example: stored port 502 and
        /// input "0502" differ as strings, so the result is Port (8), and the later
        /// Convert.ToUInt32 stores 502 again.
        /// </summary>
        private static ChangedProperties GetChangedProperties(SlaveDeviceModel slaveDevice, string address, InterfaceType interfaceType, string interfaceName, string ipAddress, string port)
        {
            var changedProperties = ChangedProperties.None;
            if (!string.Equals(interfaceName, slaveDevice.InterfaceName, StringComparison.CurrentCulture))
            {
                changedProperties |= ChangedProperties.InterfaceName;
            }

            if (interfaceType != slaveDevice.InterfaceType)
            {
                changedProperties |= ChangedProperties.InterfaceType;
            }

            // The stored IPAddress is turned into text before comparing, so the input must match
            // IPAddress.ToString() exactly to count as unchanged.
            if (!string.Equals(ipAddress, slaveDevice.IpAddress.ToString(), StringComparison.CurrentCulture))
            {
                changedProperties |= ChangedProperties.IpAddress;
            }

            if (!string.Equals(port, slaveDevice.Port.ToString(), StringComparison.CurrentCulture))
            {
                changedProperties |= ChangedProperties.Port;
            }

            // Address is compared through DeviceAddress.Equals with the raw input string, not
            // through a parsed number.
            if (!slaveDevice.Address.Equals(address))
            {
                changedProperties |= ChangedProperties.Address;
            }

            return changedProperties;
        }

        /// <summary>
        /// Assigns only flagged fields, in a fixed order, turning parse failures into domain
        /// exceptions with resource messages. Fields assigned before a failing parse stay assigned
        /// on the model. The host is notified only when all flagged fields are applied.
        /// </summary>
        private void UpdateDeviceByChangedProperties(ChangedProperties changedProperties, SlaveDeviceModel slaveDevice,
            string address, InterfaceType interfaceType, string interfaceName, string ipAddress, string port)
        {
            if ((changedProperties & ChangedProperties.InterfaceName) != 0)
            {
                slaveDevice.InterfaceName = interfaceName;
            }

            if ((changedProperties & ChangedProperties.InterfaceType) != 0)
            {
                slaveDevice.InterfaceType = interfaceType;
            }

            if ((changedProperties & ChangedProperties.IpAddress) != 0)
            {
                try
                {
                    // IPAddress.Parse throws ArgumentNullException, an ArgumentException, for null
                    // and FormatException for bad text; both are mapped to
                    // DeviceIpAddressException.
                    slaveDevice.IpAddress = IPAddress.Parse(ipAddress);
                }
                catch (Exception exception) when (exception is ArgumentException or FormatException)
                {
                    throw new DeviceIpAddressException(Properties.Resources.IpAddressRange);
                }
            }

            if ((changedProperties & ChangedProperties.Port) != 0)
            {
                try
                {
                    // Convert.ToUInt32 returns 0 for a null string; text like "-1" throws
                    // OverflowException and "abc" throws FormatException, both mapped to
                    // DevicePortException. Any value that fits a uint, such as "70000", passes
                    // this step.
                    slaveDevice.Port = Convert.ToUInt32(port);
                }
                catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
                {
                    throw new DevicePortException(Properties.Resources.PortRange);
                }
            }

            if ((changedProperties & ChangedProperties.Address) != 0)
            {
                try
                {
                    // Parsing and construction run in one try, so a failure from either, if it is
                    // one of the listed exception types, is reported as DeviceAddressException.
                    slaveDevice.Address = new DeviceAddress(Convert.ToInt32(address));
                }
                catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
                {
                    throw new DeviceAddressException(Properties.Resources.DeviceAddressRange);
                }
            }

            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        /// <summary>
        /// Checks every identity field, not only the address, and returns early with no duplicate
        /// check when nothing differs. The duplicate check runs before any assignment, so a
        /// conflict leaves the model untouched.
        /// </summary>
        public void SetAddress(string address, InterfaceType interfaceType, string interfaceName, string ipAddress, string port, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);

            var changedProperties = GetChangedProperties(slaveDevice, address, interfaceType, interfaceName, ipAddress, port);

            if (changedProperties == ChangedProperties.None)
            {
                return;
            }

            // The message lambda has no default arm, but it only runs after
            // EnforceSameDeviceInvariant has matched a device, which happens only for RS485 or
            // Ethernet.
            EnforceSameDeviceInvariant(interfaceType, interfaceName, address, ipAddress, port, deviceUniqueId,
                (deviceName) => interfaceType switch
                {
                    InterfaceType.RS485 => string.Format(
                        Properties.Resources.DeviceWithThisAddressAlreadyExists, deviceName),

                    InterfaceType.Ethernet => string.Format(
                        Properties.Resources.DeviceWithThisAddressAndIpAddressAndPortAlreadyExists, deviceName)
                });

            UpdateDeviceByChangedProperties(changedProperties, slaveDevice, address, interfaceType, interfaceName, ipAddress, port);
            // Set after the update so a parse failure above leaves IsModified as it was, even
            // though earlier fields may already have changed.
            slaveDevice.IsModified = true;
        }

        /// <summary>
        /// Like SetAddress, but first requires the target interface to be available; the
        /// availability check is skipped when nothing changed.
        /// </summary>
        public void SetInterfaceName(string interfaceName, string interfaceDisplayName, InterfaceType interfaceType, string address, string ipAddress, string port, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);

            var changedProperties = GetChangedProperties(slaveDevice, address, interfaceType, interfaceName, ipAddress, port);
            if (changedProperties == ChangedProperties.None)
            {
                return;
            }

            // Runs before the duplicate check, so a busy interface is reported even if a duplicate
            // also exists.
            if (!_getInterfaceService.CheckInterfaceAvailableByName(interfaceName))
            {
                throw new InterfaceBusyException();
            }


            // The messages here name the interface by its display name and repeat the requested
            // address, IP and port.
            EnforceSameDeviceInvariant(interfaceType, interfaceName, address, ipAddress, port, deviceUniqueId,
                (deviceName) => interfaceType switch
                {
                    InterfaceType.RS485 => string.Format(
                        Properties.Resources.DeviceAlreadyExistOnThisInterface, interfaceDisplayName, deviceName,
                        address),

                    InterfaceType.Ethernet => string.Format(
                        Properties.Resources.DeviceWithAddressAndIpAddressAndPortAlreadyExists, interfaceDisplayName, deviceName,
                        address, ipAddress, port)
                });

            UpdateDeviceByChangedProperties(changedProperties, slaveDevice, address, interfaceType, interfaceName, ipAddress, port);
            slaveDevice.IsModified = true;
        }

        public void SetAttemptCount(int attemptCount, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.AttemptCount = attemptCount;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        public void SetResponseTimeout(int timeout, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.ResponseTimeout = timeout;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        /// <summary>
        /// Uses its own duplicate check instead of EnforceSameDeviceInvariant. Candidates come from
        /// the interfaceName argument, the address compared is the device's stored address, not the
        /// address argument, and the IP is compared as text with each device's
        /// IpAddress.ToString().
        /// </summary>
        public void SetIpAddress(string ipAddress, string interfaceName, InterfaceType interfaceType, string address, string port, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);

            var changedProperties = GetChangedProperties(slaveDevice, address, interfaceType, interfaceName, ipAddress, port);

            if (changedProperties == ChangedProperties.None)
            {
                return;
            }

            // SingleOrDefault throws InvalidOperationException if more than one device matches.
            var deviceWithSameIdentity = _slaveDeviceRepository.LoadByInterfaceName(interfaceName)
                .SingleOrDefault(d => d.UniqueId != deviceUniqueId
                                       && d.IpAddress.ToString() == ipAddress
                                       && d.Address.Value == slaveDevice.Address.Value
                                       && port.Equals(d.Port.ToString()));

            if (deviceWithSameIdentity != null)
            {
                throw new DeviceWithThisAddressExistAlreadyException(
                    string.Format(Properties.Resources.DeviceWithThisAddressAndIpAddressAndPortAlreadyExists, deviceWithSameIdentity.Name));
            }

            UpdateDeviceByChangedProperties(changedProperties, slaveDevice, address, interfaceType, interfaceName, ipAddress, port);
            slaveDevice.IsModified = true;
        }

        /// <summary>
        /// Its duplicate check takes the interface, address and IP from the stored model and only
        /// the port from the argument, matching the port as text against each device's
        /// Port.ToString().
        /// </summary>
        public void SetPort(string port, string interfaceName, InterfaceType interfaceType, string address, string ipAddress, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);

            var changedProperties = GetChangedProperties(slaveDevice, address, interfaceType, interfaceName, ipAddress, port);

            if (changedProperties == ChangedProperties.None)
            {
                return;
            }

            var deviceWithSameIdentity = _slaveDeviceRepository.LoadByInterfaceName(slaveDevice.InterfaceName)
                .SingleOrDefault(d => d.UniqueId != deviceUniqueId
                                      && d.Address.Value == slaveDevice.Address.Value
                                      && d.IpAddress.Equals(slaveDevice.IpAddress)
                                      && port.Equals(d.Port.ToString()));

            if (deviceWithSameIdentity != null)
            {
                throw new DeviceWithThisAddressExistAlreadyException(
                    string.Format(Properties.Resources.DeviceWithThisAddressAndIpAddressAndPortAlreadyExists, deviceWithSameIdentity.Name));
            }

            UpdateDeviceByChangedProperties(changedProperties, slaveDevice, address, interfaceType, interfaceName, ipAddress, port);
            slaveDevice.IsModified = true;
        }

        /// <summary>
        /// Free text; stored as given with no check.
        /// </summary>
        public void SetComment(string comment, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.Comment = comment;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        /// <summary>
        /// Flag stored as given; the same load, assign, mark and push pattern as the other simple
        /// setters.
        /// </summary>
        public void SetElderRegisterForward(bool value, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.IsElderRegisterForward = value;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        public void SetElderByteForward(bool value, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.IsElderByteForward = value;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        public void SetUseGroupRequests(bool value, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.UseGroupRequests = value;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        /// <summary>
        /// The ushort type limits the value to 0–65535; no further range check is made here.
        /// </summary>
        public void SetRegistersPerRequestCount(ushort value, Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDevice.RegistersPerRequestCount = value;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
        }

        /// <summary>
        /// Tells the host first, then loads the model, removes each of its variables from the
        /// variable repository, removes the device and raises SlaveDeviceRemovedEvent. If the
        /// device is missing, the host call has already been made when InvalidOperationException is
        /// thrown.
        /// </summary>
        public void RemoveDeviceByUniqueId(Guid deviceUniqueId)
        {
            _hostAdapter.RemoveSlaveDeviceByUniqueId(deviceUniqueId);

            var deviceModel = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId) ?? throw new InvalidOperationException();
            
            // Variables are removed before the device so none of them stays in the variable
            // repository once the device is gone.
            var variableList = deviceModel.GetAllVariables();

            foreach (var variableGuid in variableList)
            {
                _variableModelRepository.RemoveByUniqueId(variableGuid);
            }

            _slaveDeviceRepository.Remove(deviceUniqueId);

            DomainEvents.Raise(new SlaveDeviceRemovedEvent(deviceUniqueId));
        }

        public SlaveDeviceData GetSlaveDeviceDataByGuid(Guid deviceGuid)
        {
            // A missing device throws InvalidOperationException rather than returning null.
            var deviceModel = _slaveDeviceRepository.LoadByUniqueId(deviceGuid) ?? throw new InvalidOperationException();
            return SlaveDeviceData.FromModel(deviceModel);
        }

        /// <summary>
        /// Lets the host choose a Boolean, Status-bound variable, passing the current binding as
        /// the starting choice. The result is stored even when it is Guid.Empty, which clears the
        /// binding.
        /// </summary>
        public string SelectStatusVariable(Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
            var variable = _hostAdapter.SelectVariable(slaveDevice.StatusVariableUId, GetStatusBindingVariableCriteria());
            slaveDevice.StatusVariableUId = variable.VariableUniqueId;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));

            // Returns the chosen variable's name, or null when the selection is Guid.Empty.
            return !Equals(Guid.Empty, variable.VariableUniqueId) ? variable.VariableName : null;
        }

        /// <summary>
        /// Same flow as SelectStatusVariable, but uses the poll binding and Poll criteria.
        /// </summary>
        public string SelectPollVariable(Guid deviceUniqueId)
        {
            var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);

            var variable = _hostAdapter.SelectVariable(slaveDevice.PollVariableUId, GetPollBindingVariableCriteria());

            slaveDevice.PollVariableUId = variable.VariableUniqueId;
            slaveDevice.IsModified = true;
            _hostAdapter.UpdateSlaveDevice(SlaveDeviceData.FromModel(slaveDevice));
            return !Equals(Guid.Empty, variable.VariableUniqueId)
                ? variable.VariableName
                : null;
        }

        /// <summary>
        /// Direct pass-through to the host adapter; the repository is not involved.
        /// </summary>
        public BindingVariableData GetBindingVariable(Guid variableUId)
        {
            return _hostAdapter.GetVariableByUniqueId(variableUId);
        }

        /// <summary>
        /// Iterator method: criteria objects are created anew each time the sequence is enumerated.
        /// Requires a Boolean variable bound as Status.
        /// </summary>
        internal static IEnumerable<BaseCriteriaData> GetStatusBindingVariableCriteria()
        {
            yield return new VariableTypeCriteriaData(VariableType.Boolean);
            yield return new BindingTypeCriteriaData(BindingType.Status);
        }

        /// <summary>
        /// Same shape as the status criteria, but with BindingType.Poll.
        /// </summary>
        internal static IEnumerable<BaseCriteriaData> GetPollBindingVariableCriteria()
        {
            yield return new VariableTypeCriteriaData(VariableType.Boolean);
            yield return new BindingTypeCriteriaData(BindingType.Poll);
        }
    }

    /// <summary>
    /// Applies variable edits made remotely. Each method looks up the variable and returns silently
    /// if it is missing. It registers a handler for the matching change event for the length of one
    /// change call, and the handler marks the given device as modified.
    /// </summary>
    internal sealed class UpdateVariableByRemoteService : IUpdateVariableByRemoteService
    {
        private readonly IVariableModelRepository _variableModelRepository;
        private readonly ISlaveDeviceRepository _slaveDeviceRepository;

        public UpdateVariableByRemoteService(
            IVariableModelRepository variableModelRepository,
            ISlaveDeviceRepository slaveDeviceRepository)
        {
            _variableModelRepository = variableModelRepository;
            _slaveDeviceRepository = slaveDeviceRepository;
        }

        public void UpdateVariableName(string name, Guid variableUniqueId, Guid deviceUniqueId)
        {
            // A missing variable is not an error here: the call just returns and no device is
            // marked.
            var variable = _variableModelRepository.GetByUniqueId(variableUniqueId);

            if (variable == null)
            {
                return;
            }

            // The using block disposes the registration right after ChangeName, so the handler
            // covers only this call. The handler ignores the event data and loads the device by
            // the deviceUniqueId argument.
            using (DomainEvents.RegisterHandler<VariableNameChangedEvent>(_ =>
            {
                var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
                slaveDevice.IsModified = true;
            }))
            {
                variable.ChangeName(name);
            }
        }

        public void UpdateVariableType(VariableType type, Guid variableGuid, Guid deviceGuid)
        {
            var variable = _variableModelRepository.GetByUniqueId(variableGuid);

            if (variable == null)
            {
                return;
            }

            // Marks the device only if ChangeType raises VariableTypeChangedEvent while the
            // handler is registered.
            using (DomainEvents.RegisterHandler<VariableTypeChangedEvent>(_ =>
            {
                var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceGuid);
                slaveDevice.IsModified = true;
            }))
            {
                variable.ChangeType(type);
            }
        }

        /// <summary>
        /// Builds a new register from the requested address and count, checked against the
        /// variable's type, then applies it. An ArgumentException from either step becomes
        /// InvalidOperationException with a 0..max range message.
        /// </summary>
        public void UpdateVariableRegister(uint register, int registerCount, Guid variableUniqueId, Guid deviceUniqueId)
        {
            var variable = _variableModelRepository.GetByUniqueId(variableUniqueId);

            if (variable == null)
            {
                return;
            }

            // The catch sits outside the using, so the handler is already disposed when the new
            // exception is thrown.
            try
            {
                using (DomainEvents.RegisterHandler<RegisterChangedEvent>(_ =>
                {
                    var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
                    slaveDevice.IsModified = true;
                }))
                {
                    variable.ChangeRegister(variable.Register.ChangeAddress(register, registerCount, variable.Type));
                }
            }
            catch (ArgumentException)
            {
                // The upper bound shown to the user comes from GetMaxRegister for the variable's
                // current type.
                throw new InvalidOperationException(string.Format(Properties.Resources.RegisterRange, 0,
                    variable.Register.GetMaxRegister(variable.Type)));
            }
        }

        public void UpdateVariableFunction(ModbusFunction function, Guid variableUniqueId, Guid deviceUniqueId)
        {
            var variable = _variableModelRepository.GetByUniqueId(variableUniqueId);

            if (variable == null)
            {
                return;
            }

            // Function changes raise ModbusFunctionChangedEvent rather than RegisterChangedEvent,
            // so a different handler type is registered here.
            using (DomainEvents.RegisterHandler<ModbusFunctionChangedEvent>(_ =>
            {
                var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
                slaveDevice.IsModified = true;
            }))
            {
                variable.ChangeFunction(function);
            }
        }

        /// <summary>
        /// Changes only the bit within the register, checked against the variable's type; any
        /// ArgumentException is reported with the bit-range message.
        /// </summary>
        public void UpdateVariableBit(uint bit, Guid variableUniqueId, Guid deviceUniqueId)
        {
            var variable = _variableModelRepository.GetByUniqueId(variableUniqueId);

            if (variable == null)
            {
                return;
            }

            try
            {
                using (DomainEvents.RegisterHandler<RegisterChangedEvent>(_ =>
                {
                    var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
                    slaveDevice.IsModified = true;
                }))
                {
                    variable.ChangeRegister(variable.Register.ChangeBit(bit, variable.Type));
                }
            }
            catch (ArgumentException)
            {
                throw new InvalidOperationException(Properties.Resources.BitRange);
            }
        }

        /// <summary>
        /// Keeps the current register count and changes only the address, sharing the range message
        /// used by UpdateVariableRegister.
        /// </summary>
        public void UpdateVariableAddress(uint address, Guid variableUniqueId, Guid deviceUniqueId)
        {
            var variable = _variableModelRepository.GetByUniqueId(variableUniqueId);

            if (variable == null)
            {
                return;
            }

            try
            {
                using (DomainEvents.RegisterHandler<RegisterChangedEvent>(_ =>
                {
                    var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
                    slaveDevice.IsModified = true;
                }))
                {
                    variable.ChangeRegister(variable.Register.ChangeAddress(address, variable.Register.Count, variable.Type));
                }
            }
            catch (ArgumentException)
            {
                throw new InvalidOperationException(string.Format(Properties.Resources.RegisterRange, 0,
                    variable.Register.GetMaxRegister(variable.Type)));
            }
        }

        /// <summary>
        /// Keeps the current address and changes only the count; a count that the type or range
        /// rejects surfaces as the same register-range message.
        /// </summary>
        public void UpdateVariableRegisterCount(int registerCount, Guid variableUniqueId, Guid deviceUniqueId)
        {
            var variable = _variableModelRepository.GetByUniqueId(variableUniqueId);

            if (variable == null)
            {
                return;
            }

            try
            {
                using (DomainEvents.RegisterHandler<RegisterChangedEvent>(_ =>
                {
                    var slaveDevice = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
                    slaveDevice.IsModified = true;
                }))
                {
                    variable.ChangeRegister(variable.Register.ChangeAddress(variable.Register.Address, registerCount, variable.Type));
                }
            }
            catch (ArgumentException)
            {
                throw new InvalidOperationException(string.Format(Properties.Resources.RegisterRange, 0,
                    variable.Register.GetMaxRegister(variable.Type)));
            }
        }
    }
}
