/*
 * Abstract base for the criteria that IOutputAdapter.SelectVariable takes.
 */
namespace MasterModbus.Application.BoundaryDataObjects
{
    public abstract class BaseCriteriaData
    {
    }
}
