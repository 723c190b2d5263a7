/*
 * Internal source that returns all interface models and has no write members.
 */
using System.Collections.Generic;

namespace MasterModbus.Domain
{
    internal interface IInterfaceRepository
    {
        IEnumerable<InterfaceModel> GetAll();
    }
}
