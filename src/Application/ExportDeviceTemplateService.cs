/*
 * Exports one slave device as a template file. It asks for a save path, loads the device, and
 * resolves each of its variable ids through the variable repository. It then hands the combined
 * DeviceTemplateData to the save service and returns that service's task for the caller to await.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;
using Jalmenex.DeviceTemplates.Properties;

namespace MasterModbus.Application
{
	public sealed class ExportDeviceTemplateService
	{
		private readonly IOpenFileDialogPresenter _openFileDialogPresenter;
		private readonly ISaveDeviceTemplateService _saveDeviceTemplateService;
		private readonly ISlaveDeviceRepository _slaveDeviceRepository;
		private readonly IVariableModelRepository _variableModelRepository;

		public ExportDeviceTemplateService(ISaveDeviceTemplateService saveDeviceTemplateService, IOpenFileDialogPresenter openFileDialogPresenter,
			ISlaveDeviceRepository slaveDeviceRepository, IVariableModelRepository variableModelRepository)
		{
			_saveDeviceTemplateService = saveDeviceTemplateService;
			_openFileDialogPresenter = openFileDialogPresenter;
			_slaveDeviceRepository = slaveDeviceRepository;
			_variableModelRepository = variableModelRepository;
		}

		public Task Export(Guid deviceUniqueId)
		{
			// The path is asked for before the device is loaded, so with the repository shown an
			// unknown id throws only after the dialog has been shown.
			var path = _openFileDialogPresenter.ShowSaveFileDialog($@"{Resources.DeviceTemplates} (*.dvtpe)|*.dvtpe", Resources.DeviceTemplateSave);
			var slaveDeviceModel = _slaveDeviceRepository.LoadByUniqueId(deviceUniqueId);
			var slaveDeviceData = SlaveDeviceData.FromModel(slaveDeviceModel);
			// ToArray resolves every variable now, in the order the device data lists them, not
			// lazily while saving.
			var variables = slaveDeviceData.Variables.Select(id => _variableModelRepository.GetByUniqueId(id)).Select(VariableModelData.FromModel).ToArray();
			var deviceTemplateData = new DeviceTemplateData(slaveDeviceData, variables);
			return _saveDeviceTemplateService.SaveToFile(deviceTemplateData, path);
		}
	}
}
