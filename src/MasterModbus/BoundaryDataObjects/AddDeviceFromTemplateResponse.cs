/*
 * Pairs a loaded device template with the description of the interface it is to be added on,
 * returned as one result when a device is added from a template.
 */
namespace MasterModbus.Application.BoundaryDataObjects
{
    public sealed class AddDeviceFromTemplateResponse
    {
        public AddDeviceFromTemplateResponse(
            DeviceTemplateData templateData, 
            InterfaceDescriptionData interfaceDescription)
        {
            TemplateData = templateData;
            InterfaceDescription = interfaceDescription;
        }

        public DeviceTemplateData TemplateData { get; }

        public InterfaceDescriptionData InterfaceDescription { get; }
    }
}
