/*
 * Selection criterion carrying one VariableType, for the criteria list passed to
 * IOutputAdapter.SelectVariable.
 */
using MasterModbus.Domain;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public class VariableTypeCriteriaData : BaseCriteriaData
    {
        public VariableTypeCriteriaData(VariableType variableType)
        {
            VariableType = variableType;
        }

        public VariableType VariableType { get; }
    }
}
