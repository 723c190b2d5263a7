namespace MasterModbus.Data;

// ModbusInterface Repository
internal sealed class InterfaceRepository : Domain.IInterfaceRepository {
  /// <summary>
  /// Keyed by InterfaceModel.UniqueName with the default ordinal, case-sensitive string comparer.
  /// </summary>
  private readonly Dictionary<string, Domain.InterfaceModel> _interfaces;

  public InterfaceRepository() {
    _interfaces = new Dictionary<string, Domain.InterfaceModel>();
  }
  public IEnumerable<Domain.InterfaceModel> GetAll() {
    // Returns the live value collection rather than a snapshot, so later Store calls show up in
    // it.
    return _interfaces.Values;
  }
  public void Store(Domain.InterfaceModel aggregate) {
    // Here you can use the method "Store", because "InterfaceModel" has too few parameters and can be categorized as Value Object.
    _interfaces.Add(aggregate.UniqueName, aggregate);
  }
}
