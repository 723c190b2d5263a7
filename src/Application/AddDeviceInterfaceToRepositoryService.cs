/*
 * Reads the interface descriptions reported by the output adapter, turns each into an
 * InterfaceModel and stores it in the given repository, in the order the adapter returns them.
 */
using System.Linq;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Data;
using MasterModbus.Domain;

namespace MasterModbus.Application
{
	internal sealed class AddDeviceInterfaceToRepositoryService
	{
		private readonly IOutputAdapter _outputAdapter;

		internal AddDeviceInterfaceToRepositoryService(IOutputAdapter outputAdapter)
		{
			_outputAdapter = outputAdapter;
		}

		public void AddTo(InterfaceRepository interfaceRepository)
		{
			// The query is lazy, so the adapter's list is read only when the loop enumerates it.
			var interfaceDescriptions = _outputAdapter
				.GetInterfaceDescriptions()
				.Select(item => new InterfaceModel(item.Name, item.MaxDeviceCount, item.InterfaceType, item.DisplayName));
			foreach (var interfaceModel in interfaceDescriptions)
			{
				interfaceRepository.Store(interfaceModel);
			}
		}
	}
}
