/*
 * Asynchronously writes one DeviceTemplateData to the named file.
 */
using System.Threading.Tasks;
using MasterModbus.Application.BoundaryDataObjects;

namespace MasterModbus.Application
{
    public interface ISaveDeviceTemplateService
    {
        Task SaveToFile(DeviceTemplateData deviceData, string fileName);
    }
}
