/*
 * Imports slave devices from template files that the user picks. After checking that some
 * interface has room, it shows an open-file dialog and lets the template host convert the chosen
 * files. It then loads template data and adds one device per template. Each device goes on the
 * first available interface of the template's type and gets the lowest free address there. It is
 * stored with its variables, reported to the host adapter and announced by a
 * SlaveDeviceAddedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DomainTemplates;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;
using MasterModbus.Domain.Events;
using MasterModbus.Properties;
using Jalmenex.ExternalInterfaces.Interfaces;
using TemplateResources = Jalmenex.DeviceTemplates.Properties.Resources;

namespace MasterModbus.Application
{
	public sealed class ImportDeviceFromTemplateService
	{
		private readonly ILoadDeviceTemplateDataService _loadDeviceTemplateService;
		private readonly IDeviceTemplateHost _deviceTemplateHost;
		private readonly ISlaveDeviceRepository _slaveDeviceRepository;
		private readonly IOutputAdapter _hostAdapter;
		private readonly IVariableModelRepository _variableModelRepository;
		private readonly IGetInterfaceService _getInterfaceService;
		private readonly IOpenFileDialogPresenter _openFileDialogPresenter;
		/// <summary>
		/// Built here over the same device repository, covering the full range from
		/// DeviceAddress.Minimum to DeviceAddress.Maximum.
		/// </summary>
		private readonly GetFirstAvailableDeviceAddressService _availableDeviceAddressService;

		public ImportDeviceFromTemplateService(ILoadDeviceTemplateDataService loadDeviceTemplateService, IDeviceTemplateHost deviceTemplateHost,
			ISlaveDeviceRepository slaveDeviceRepository,  IOutputAdapter hostAdapter, IVariableModelRepository variableModelRepository,
			IGetInterfaceService getInterfaceService, IOpenFileDialogPresenter openFileDialogPresenter)
		{
			_loadDeviceTemplateService = loadDeviceTemplateService;
			_deviceTemplateHost = deviceTemplateHost;
			_slaveDeviceRepository = slaveDeviceRepository;
			_availableDeviceAddressService = new GetFirstAvailableDeviceAddressService(DeviceAddress.Minimum, DeviceAddress.Maximum, _slaveDeviceRepository);
			_hostAdapter = hostAdapter;
			_variableModelRepository = variableModelRepository;
			_getInterfaceService = getInterfaceService;
			_openFileDialogPresenter = openFileDialogPresenter;
		}

		public async Task ImportFromFiles()
		{
			// Fails before any dialog is shown when every interface is at its device limit.
			if (!_getInterfaceService.GetAllAvailableInterfaces().Any())
			{
				throw new InvalidOperationException(Resources.AllInterfacesAreBusy);
			}
			var selectedPaths = _openFileDialogPresenter.ShowOpenFileDialog(_deviceTemplateHost.GetInitialNetDeviceLocalDirectory(),
				$@"{TemplateResources.DeviceTemplates} (*.dvtpe;.dvtp)|*.dvtpe;*.dvtp|{TemplateResources.AllFiles} (*.*)|*.*", TemplateResources.DeviceTemplatesLoad);
			// The load service reads the converter's output paths, not the paths the user
			// selected.
			var unzippedPaths = await _deviceTemplateHost.RunDeviceTemplateConverter(selectedPaths);
			var deviceTemplatesData = await _loadDeviceTemplateService.LoadFromFiles(unzippedPaths);
			foreach (var deviceTemplate in deviceTemplatesData)
			{
				// Availability is queried again for each template, so devices added earlier in
				// this loop count toward each interface's limit.
				var interfaceForTemplate = _getInterfaceService.GetAllAvailableInterfaces()
					.FirstOrDefault(item => item.InterfaceType == deviceTemplate.DeviceData.InterfaceType);

				if (interfaceForTemplate == null)
				{
					// Templates handled before this one stay added; only the remaining ones are
					// skipped.
					throw new InvalidOperationException(Resources.AllInterfacesAreBusy);
				}

				AddSlaveDeviceFromTemplate(deviceTemplate, interfaceForTemplate);
			}
		}

		private void AddSlaveDeviceFromTemplate(DeviceTemplateData templateData, InterfaceDescriptionData interfaceDescription)
		{
			// Throws InvalidOperationException when every address on the interface is taken.
			var address = _availableDeviceAddressService.GetByInterface(interfaceDescription.Name);
			var metadata = new SlaveDeviceMetaData(templateData.DeviceData.MetaData.DeviceTemplateId, templateData.DeviceData.MetaData.CreationDateTime);
			var data = templateData.DeviceData;
			// The template's unique id is kept, while the interface name and address come from
			// this import. With the repository shown, an id that is already stored makes
			// Dictionary.Add throw.
			var slaveDeviceModel = new SlaveDeviceModel(data.UniqueId, data.Name, interfaceDescription.Name,
					data.InterfaceType, address, null, metadata)
			{
				AttemptCount = data.AttemptCount,
				Comment = data.Comment,
				IpAddress = data.IpAddress,
				IsElderByteForward = data.IsElderByteForward,
				IsElderRegisterForward = data.IsElderRegisterForward,
				Port = data.Port,
				Protocol = data.Protocol,
				RegistersPerRequestCount = data.RegistersPerRequestCount,
				ResponseTimeout = data.ResponseTimeout,
				UseGroupRequests = data.UseGroupRequests,
				VariableNamesPrefix = data.VariableNamesPrefix,
				VariableNamesPostfix = data.VariableNamesPostfix,
			};
			slaveDeviceModel.MarkAsNew();
			// Store runs before any variable is created, so with the repository shown a full
			// repository or an address clash throws first.
			_slaveDeviceRepository.Store(slaveDeviceModel);
			var deviceData = SlaveDeviceData.FromModel(slaveDeviceModel);
			var variablesData = AddDeviceVariables(templateData.Variables, slaveDeviceModel);
			_hostAdapter.AddNewSlaveDeviceFromTemplate(deviceData, variablesData);
			// The event carries the interface's display name, while the model stores its unique
			// name.
			DomainEvents.Raise(new SlaveDeviceAddedEvent(deviceData.UniqueId, data.Name, interfaceDescription.DisplayName, deviceData.Address));
		}

		private IEnumerable<VariableModelData> AddDeviceVariables(IReadOnlyList<VariableModelData> variables, SlaveDeviceModel deviceModel)
		{
			var variableModels = new List<VariableModelData>();
			foreach (var templateVariable in variables)
			{
				// Template variable ids are reused, so with the repository shown, an id already
				// present makes Add throw.
				var variableModel = new VariableModel(templateVariable.UniqueId, templateVariable.Name, templateVariable.Type,
					new VariableRegister(templateVariable.Register, templateVariable.Bit, templateVariable.RegisterCount, templateVariable.Type),
					templateVariable.Comment, templateVariable.Function, Guid.Empty, Period.FromValue(templateVariable.Period))
				{
					ByChanging = templateVariable.ByChanging,
				};

				var variableModelData = VariableModelData.FromModel(variableModel);
				variableModels.Add(variableModelData);
				// Each variable is added to the repository and its id registered on the device in
				// the same iteration, which keeps the two in step.
				_variableModelRepository.Add(variableModel);
				deviceModel.AddVariable(templateVariable.UniqueId);
			}

			return variableModels;
		}
	}
}
