/*
 * Finds free device addresses on a named interface within an inclusive range fixed at
 * construction, by comparing that range with the addresses of devices already stored for the
 * interface.
 */
using System;
using System.Linq;
using MasterModbus.Domain;
using MasterModbus.Properties;
namespace MasterModbus.Application;

internal sealed class GetFirstAvailableDeviceAddressService
{
	private readonly int _minAddress;
	private readonly int _maxAddress;
	private readonly ISlaveDeviceRepository _slaveDeviceRepository;

	public GetFirstAvailableDeviceAddressService(DeviceAddress minAddress, DeviceAddress maxAddress, ISlaveDeviceRepository slaveDeviceRepository)
	{
		_minAddress = minAddress.Value;
		_maxAddress = maxAddress.Value;
		_slaveDeviceRepository = slaveDeviceRepository;
	}

	internal DeviceAddress GetByInterface(string interfaceName)
	{
		var busyAddresses = _slaveDeviceRepository.LoadByInterfaceName(interfaceName).Select(item => item.Address.Value).ToList();
		// Takes the lowest unused address, for example 3 for range 1..5 with busy addresses 1, 2
		// and 4; -1 from DefaultIfEmpty marks that every address is taken.
		var address = Enumerable.Range(_minAddress, (_maxAddress - _minAddress) + 1)
			.Where(item => busyAddresses.IndexOf(item) < 0)
			.DefaultIfEmpty(-1)
			.First();
		if (address < 0)
		{
			throw new InvalidOperationException(Resources.AllAddressesAreBusy);
		}

		return new DeviceAddress(address);
	}

	internal bool IsAvailableByInterface(string interfaceName, int address)
	{
		// Addresses outside the range throw instead of being reported as unavailable.
		if ((address < _minAddress) || (address > _maxAddress))
		{
			throw new InvalidOperationException();
		}

		return !_slaveDeviceRepository.LoadByInterfaceName(interfaceName).Select(item => item.Address.Value).ToList().Contains(address);
	}
}
