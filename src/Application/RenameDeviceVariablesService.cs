/*
 * Replaces the naming prefix and postfix on every variable of one slave device and notifies the
 * output adapter of each new name. It then records the new affixes on the device and pushes the
 * updated device data to the adapter.
 */
using System;
using System.Linq;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;

namespace MasterModbus.Application
{
	public sealed class RenameDeviceVariablesService
	{
		private readonly ISlaveDeviceRepository _slaveDeviceRepository;
		private readonly IVariableModelRepository _variableModelRepository;
		private readonly IOutputAdapter _outputAdapter;

		public RenameDeviceVariablesService(ISlaveDeviceRepository slaveDeviceRepository, IVariableModelRepository variableModelRepository,
			 IOutputAdapter outputAdapter)
		{
			_slaveDeviceRepository = slaveDeviceRepository;
			_variableModelRepository = variableModelRepository;
			_outputAdapter = outputAdapter;
		}

		public void RenameVariables(Guid deviceId, string newPrefix, string newPostfix)
		{
			var deviceModel = _slaveDeviceRepository.LoadByUniqueId(deviceId);
			var variablesIdentifiers = deviceModel.GetAllVariables();
			var variables = variablesIdentifiers.Select(_variableModelRepository.GetByUniqueId);
			foreach (var variable in variables)
			{
				var variableBaseName = variable.Name;
				// Only affixes actually present are stripped, and a name without the old prefix
				// keeps its full text. Example: with old affixes "P1_" and "_a", the name
				// "P1_Temp_a" becomes "Temp". With new prefix "P2_" and an empty postfix, it then
				// becomes "P2_Temp".
				if (variableBaseName.StartsWith(deviceModel.VariableNamesPrefix))
				{
					variableBaseName = variableBaseName[deviceModel.VariableNamesPrefix.Length.. ];
				}

				if (variableBaseName.EndsWith(deviceModel.VariableNamesPostfix))
				{
					variableBaseName = variableBaseName[..^deviceModel.VariableNamesPostfix.Length];
				}

				var newName = newPrefix + variableBaseName + newPostfix;
				variable.ChangeName(newName);
				_outputAdapter.NotifyOnVariableNameChanging(variable.Name, variable.UniqueId, deviceId);
			}

			// The device's affixes change only after the loop, because the loop strips the old
			// values read from the device.
			deviceModel.VariableNamesPrefix = newPrefix;
			deviceModel.VariableNamesPostfix = newPostfix;
			deviceModel.IsModified = true;
			var deviceData = SlaveDeviceData.FromModel(deviceModel);
			_outputAdapter.UpdateSlaveDevice(deviceData);
		}
	}
}
