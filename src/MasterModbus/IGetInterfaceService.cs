/*
 * Lists interface descriptions, either all of them or only available ones, and checks whether one
 * interface is available by name.
 */
using System.Collections.Generic;
using MasterModbus.Application.BoundaryDataObjects;

namespace MasterModbus.Application
{
    public interface IGetInterfaceService
    {
        IEnumerable<InterfaceDescriptionData> GetAllAvailableInterfaces();

        bool CheckInterfaceAvailableByName(string interfaceName);

        IEnumerable<InterfaceDescriptionData> GetAllInterfaces();
    }
}
