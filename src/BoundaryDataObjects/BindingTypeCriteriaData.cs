/*
 * Selection criterion carrying one BindingType, for the criteria list passed to
 * IOutputAdapter.SelectVariable.
 */
namespace MasterModbus.Application.BoundaryDataObjects
{
    public class BindingTypeCriteriaData : BaseCriteriaData
    {
        public BindingTypeCriteriaData(BindingType bindingType)
        {
            BindingType = bindingType;
        }

        public BindingType BindingType { get; }
    }
}
