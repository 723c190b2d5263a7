/*
 * Builds the module's object graph in one constructor. One slave-device repository, one variable
 * repository and one interface repository are created here and shared by every service and
 * component, so a change made through one property is seen through all the others. The interface
 * repository is filled from the output adapter before anything reads it. The interface service is
 * built before the two consumers that take it. The host's adapter, template host and file-dialog
 * presenter are passed on unchanged.
 */
using Jalmenex.ExternalInterfaces.Interfaces;
using MasterModbus.Data;
using MasterModbus.Domain;

namespace MasterModbus.Application
{
	// The start of the module: the SCADA host creates it with what it hands a module and reaches its devices, variables and templates through it.
	public sealed class MasterModbusModule
	{
		public MasterModbusModule(IOutputAdapter outputAdapter, IDeviceTemplateHost deviceTemplateHost, IOpenFileDialogPresenter openFileDialogPresenter)
		{
			var slaveDeviceRepository = new SlaveDeviceRepository();
			var variableModelRepository = new VariableModelRepository();
			var interfaceRepository = new InterfaceRepository();
			// Filling must come first, because the interface service and the components that check
			// whether an interface is available read this repository.
			new AddDeviceInterfaceToRepositoryService(outputAdapter).AddTo(interfaceRepository);

			DeviceRepository = slaveDeviceRepository;
			VariableRepository = variableModelRepository;
			Interfaces = new GetInterfaceService(slaveDeviceRepository, interfaceRepository);
			SlaveDevices = new SlaveDevicesComponent(slaveDeviceRepository, outputAdapter, variableModelRepository, Interfaces);
			Variables = new VariableComponent(slaveDeviceRepository, variableModelRepository, outputAdapter);
			RemoteUpdates = new UpdateVariableByRemoteService(variableModelRepository, slaveDeviceRepository);
			RenameDeviceVariables = new RenameDeviceVariablesService(slaveDeviceRepository, variableModelRepository, outputAdapter);
			ExportDeviceTemplate = new ExportDeviceTemplateService(new SaveDeviceTemplateService(), openFileDialogPresenter,
				slaveDeviceRepository, variableModelRepository);
			// Import loads through a load service that gives the device and its variables new
			// unique ids, so one template file can be imported more than once.
			ImportDeviceFromTemplate = new ImportDeviceFromTemplateService(new LoadDeviceTemplateDataService(), deviceTemplateHost,
				slaveDeviceRepository, outputAdapter, variableModelRepository, Interfaces, openFileDialogPresenter);
		}

		// The validation processors that a caller hands to the variable component take the repositories.
		public ISlaveDeviceRepository DeviceRepository { get; }

		public IVariableModelRepository VariableRepository { get; }

		public IGetInterfaceService Interfaces { get; }

		public ISlaveDevicesComponent SlaveDevices { get; }

		public IVariableComponent Variables { get; }

		public IUpdateVariableByRemoteService RemoteUpdates { get; }

		public RenameDeviceVariablesService RenameDeviceVariables { get; }

		public ExportDeviceTemplateService ExportDeviceTemplate { get; }

		public ImportDeviceFromTemplateService ImportDeviceFromTemplate { get; }
	}
}
