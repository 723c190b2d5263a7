/*
 * Keeps variable models by unique id; ValidateVariableNameProcessor scans GetAll for duplicate
 * names.
 */
using System;
using System.Collections.Generic;

namespace MasterModbus.Domain
{
    public interface IVariableModelRepository
    {
        VariableModel GetByUniqueId(Guid modelUniqueId);

        void Add(VariableModel model);

        void RemoveByUniqueId(Guid variableUniqueId);

        IEnumerable<VariableModel> GetAll();
    }
}
