using System.Text.Json;
using MasterModbus.Application;
using MasterModbus.Application.BoundaryDataObjects;
namespace MasterModbus.Data;

// Reads device templates from their JSON files. A template describes a device to create,
// so each load gives the device and each of its variables a new unique id, and the status, poll and command links
// to those variables follow them.
internal sealed class LoadDeviceTemplateDataService : ILoadDeviceTemplateDataService
{
	public async Task<IReadOnlyCollection<DeviceTemplateData>> LoadFromFiles(IEnumerable<string> fileNames)
	{
		var templates = new List<DeviceTemplateData>();
		// Files are read one after another; a missing or unreadable file throws out of the loop
		// and no templates are returned.
		foreach (var fileName in fileNames)
		{
			await using var stream = File.OpenRead(fileName);
			var template = await JsonSerializer.DeserializeAsync<DeviceTemplateData>(stream, SaveDeviceTemplateService.JsonOptions);
			templates.Add(WithNewUniqueIds(template!));
		}

		return templates;
	}

	private static DeviceTemplateData WithNewUniqueIds(DeviceTemplateData template)
	{
		// Distinct keeps ToDictionary from throwing when variables share an id; such variables all
		// get the same new id.
		var newIds = template.Variables.Select(v => v.UniqueId).Distinct().ToDictionary(id => id, _ => Guid.NewGuid());
		// An id that no template variable has, such as an unset link or one to a variable outside
		// the template, is kept unchanged.
		Guid NewId(Guid id) => newIds.TryGetValue(id, out var newId) ? newId : id;
		var variables = template.Variables
			.Select(v => new VariableModelData(NewId(v.UniqueId), v.Name, v.Type, v.Register, v.Function, v.Period, v.Comment, v.Bit,
				NewId(v.VariableAsCommand), v.ByChanging, v.RegisterCount))
			.ToArray();
		var d = template.DeviceData;
		var device = new SlaveDeviceData(Guid.NewGuid(), d.Name, d.InterfaceType, d.InterfaceName, d.Address, d.Comment, d.AttemptCount,
			d.Protocol, d.IpAddress, d.Port, NewId(d.StatusVariableUId), NewId(d.PollVariableUId), d.IsElderByteForward, d.IsElderRegisterForward,
			d.UseGroupRequests, d.RegistersPerRequestCount, d.ResponseTimeout, variables.Select(v => v.UniqueId).ToArray(), d.MetaData!,
			d.VariableNamesPrefix, d.VariableNamesPostfix);
		return new DeviceTemplateData(device, variables);
	}
}
