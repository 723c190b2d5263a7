/*
 * Keeps slave devices in memory, keyed by unique id and capped at 32. Address uniqueness is
 * checked when a device is stored. Lookup by device id throws when nothing is found, while lookup
 * by variable id returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MasterModbus.Domain;
using MasterModbus.Domain.Exceptions;
namespace MasterModbus.Data;

internal sealed class SlaveDeviceRepository : ISlaveDeviceRepository
{
	internal const int MaxDeviceCount = 32;

	private readonly Dictionary<Guid, SlaveDeviceModel> _models;

	public SlaveDeviceRepository()
	{
		_models = new Dictionary<Guid, SlaveDeviceModel>();
	}

	public void Store(SlaveDeviceModel model)
	{
		// The cap is checked before the duplicate checks, so a full repository rejects every
		// device.
		if (_models.Count >= MaxDeviceCount)
		{
			throw new MaximumDeviceCountException();
		}

		switch (model.InterfaceType)
		{
			// On RS485 an address may be used once per interface name.
			case InterfaceType.RS485:
				if (_models.Values.Any(item => item.Address.Equals(model.Address)
                                               && string.Equals(item.InterfaceName, model.InterfaceName, StringComparison.CurrentCulture)))
				{
					throw new DeviceWithThisAddressExistAlreadyException();
				}
				break;
			case InterfaceType.Ethernet:
				// On Ethernet only the combination of address, IP address, port and interface name
				// must be unique.
				if (_models.Values.Any(item => item.Address.Equals(model.Address) 
                                               && item.IpAddress.Equals(model.IpAddress)
                                               && item.Port.Equals(model.Port)
                                               && string.Equals(item.InterfaceName, model.InterfaceName, StringComparison.CurrentCulture)))
				{
					throw new DeviceWithThisAddressExistAlreadyException();
				}
				break;
			default:
				throw new NotSupportedException();
		}

		// Dictionary.Add throws ArgumentException if the same unique id is already stored.
		_models.Add(model.UniqueId, model);
	}

	public SlaveDeviceModel LoadByUniqueId(Guid uniqueId)
	{
		if (!_models.TryGetValue(uniqueId, out var deviceModel))
		{
			throw new SlaveDeviceModelNotFoundException();
		}

		return deviceModel;
	}

	public SlaveDeviceModel LoadByVariableUniqueId(Guid variableModelUId)
	{
		// Searches the status and poll variable ids as well as the regular variables; returns null
		// when no device owns the id.
		return _models.Values.FirstOrDefault(item => GetAllVariableUIds(item).Any(variableId => Equals(variableId, variableModelUId)));
	}

	public IEnumerable<SlaveDeviceModel> LoadAll()
	{
		// This is the dictionary's own value collection, so later stores and removals show through
		// it.
		return _models.Values;
	}

	public IEnumerable<SlaveDeviceModel> LoadByInterfaceName(string interfaceName)
	{
		return _models.Values.Where(item => string.Equals(item.InterfaceName, interfaceName, StringComparison.InvariantCulture));
	}

	public void Remove(Guid uniqueGuid)
	{
		// The empty Guid is rejected as if null; an unknown id throws not-found below.
		if (uniqueGuid == default)
		{
			throw new ArgumentNullException(nameof(uniqueGuid));
		}

		if (!_models.Remove(uniqueGuid))
		{
			throw new SlaveDeviceModelNotFoundException();
		}
	}

	private static IEnumerable<Guid> GetAllVariableUIds(SlaveDeviceModel model)
	{
		yield return model.StatusVariableUId;
		yield return model.PollVariableUId;

		foreach (var uid in model.GetAllVariables())
		{
			yield return uid;
		}
	}
}
