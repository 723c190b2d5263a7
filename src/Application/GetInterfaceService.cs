/*
 * Reports which interfaces still have room for another slave device. An interface counts as
 * available when its maximum device count is negative, or when fewer devices than that maximum are
 * stored under its unique name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;

namespace MasterModbus.Application
{
	internal sealed class GetInterfaceService : IGetInterfaceService
	{
		private readonly ISlaveDeviceRepository _slaveDeviceRepository;
		private readonly IInterfaceRepository _interfaceRepository;

		public GetInterfaceService(ISlaveDeviceRepository slaveDeviceRepository, IInterfaceRepository interfaceRepository)
		{
			_slaveDeviceRepository = slaveDeviceRepository;
			_interfaceRepository = interfaceRepository;
		}

		public IEnumerable<InterfaceDescriptionData> GetAllAvailableInterfaces()
		{
			// The result is lazy, so each enumeration queries both repositories again and sees
			// devices added in between.
			return _interfaceRepository.GetAll()
				.Where(IsInterfaceAvailable)
				.Select(item => new InterfaceDescriptionData(item.UniqueName, item.DisplayName, item.InterfaceType, item.MaxDeviceCount));
		}

		public IEnumerable<InterfaceDescriptionData> GetAllInterfaces()
		{
			return _interfaceRepository.GetAll()
				.Select(im => new InterfaceDescriptionData(im.UniqueName, im.DisplayName, im.InterfaceType, im.MaxDeviceCount));
		}

		public bool CheckInterfaceAvailableByName(string interfaceName)
		{
			// SingleOrDefault throws if two interfaces share the name, and an unknown name throws
			// below.
			var interfaceModel = _interfaceRepository.GetAll().SingleOrDefault(i => string.Equals(i.UniqueName, interfaceName, StringComparison.CurrentCulture));
			if (interfaceModel == null)
			{
				throw new InvalidOperationException();
			}
			return IsInterfaceAvailable(interfaceModel);

		}

		private bool IsInterfaceAvailable(InterfaceModel model)
		{
			// Example: with a maximum of 2 and one stored device, 1 < 2 and the interface is
			// available; a second device makes it full.
			return model.MaxDeviceCount < 0 || _slaveDeviceRepository.LoadByInterfaceName(model.UniqueName).Count() < model.MaxDeviceCount;
		}
	}
}
