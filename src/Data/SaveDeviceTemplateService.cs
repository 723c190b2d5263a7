using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using MasterModbus.Application;
using MasterModbus.Application.BoundaryDataObjects;
namespace MasterModbus.Data;

// Writes a device template (the device and its variables) to a file as JSON.
internal sealed class SaveDeviceTemplateService : ISaveDeviceTemplateService
{
	internal static readonly JsonSerializerOptions JsonOptions = new()
	{
		WriteIndented = true,
		Converters = { new JsonStringEnumConverter(), new IpAddressConverter() },
	};

	public async Task SaveToFile(DeviceTemplateData deviceData, string fileName)
	{
		await using var stream = File.Create(fileName);
		await JsonSerializer.SerializeAsync(stream, deviceData, JsonOptions);
	}

	// An IP address stands in the file as its text.
	private sealed class IpAddressConverter : JsonConverter<IPAddress>
	{
		public override IPAddress Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => IPAddress.Parse(reader.GetString()!);

		public override void Write(Utf8JsonWriter writer, IPAddress value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
	}
}
