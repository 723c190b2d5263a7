/*
 * Asynchronously reads device templates from the given files and returns them as one collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MasterModbus.Application.BoundaryDataObjects;

namespace MasterModbus.Application
{
    public interface ILoadDeviceTemplateDataService
    {
        Task<IReadOnlyCollection<DeviceTemplateData>> LoadFromFiles(
            IEnumerable<string> fileNames);
    }
}
