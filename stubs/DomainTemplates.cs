// Stands in for the SCADA host program's DomainTemplates library; written from its callers in src/.
using System.Collections.Immutable;

namespace DomainTemplates;

// An object whose identity is one attribute: two entities are equal when that attribute is.
public abstract class Entity<T> {
  protected abstract T GetUniqueAttribute();

  public override bool Equals(object? obj) =>
    obj is Entity<T> other && GetType() == other.GetType() && EqualityComparer<T>.Default.Equals(GetUniqueAttribute(), other.GetUniqueAttribute());

  public override int GetHashCode() => GetUniqueAttribute()?.GetHashCode() ?? 0;
}

// An object that is equal to another of its type when all its equality attributes are.
public abstract class ValueObject<T> where T : ValueObject<T> {
  protected abstract IEnumerable<object> GetEqualityAttributes();

  public override bool Equals(object? obj) =>
    obj is T other && GetEqualityAttributes().SequenceEqual(other.GetEqualityAttributes());

  public override int GetHashCode() =>
    GetEqualityAttributes().Aggregate(17, (hash, attribute) => hash * 31 + (attribute?.GetHashCode() ?? 0));

  public static bool operator ==(ValueObject<T>? left, ValueObject<T>? right) => left?.Equals(right) ?? right is null;

  public static bool operator !=(ValueObject<T>? left, ValueObject<T>? right) => !(left == right);
}

public abstract class DomainEvent {
}

// Handlers see the events raised in their own flow of execution (also after an await), not those of parallel flows.
public static class DomainEvents {
  private static readonly AsyncLocal<ImmutableList<Delegate>> Handlers = new();

  public static IDisposable RegisterHandler<T>(Action<T> handler) where T : DomainEvent {
    Handlers.Value = (Handlers.Value ?? ImmutableList<Delegate>.Empty).Add(handler);
    return new Registration(() => Handlers.Value = Handlers.Value.Remove(handler));
  }

  public static void Raise<T>(T domainEvent) where T : DomainEvent {
    foreach (var handler in HandlersOf<T>()) {
      handler(domainEvent);
    }
  }

  // Creates the event only when a handler for it is registered.
  public static void RaiseWithDeferredCreation<T>(Func<T> createEvent) where T : DomainEvent {
    var handlers = HandlersOf<T>();
    if (handlers.Count > 0) {
      var domainEvent = createEvent();
      handlers.ForEach(handler => handler(domainEvent));
    }
  }

  private static List<Action<T>> HandlersOf<T>() => (Handlers.Value ?? ImmutableList<Delegate>.Empty).OfType<Action<T>>().ToList();

  private sealed class Registration(Action remove) : IDisposable {
    public void Dispose() => remove();
  }
}
