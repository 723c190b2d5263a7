/*
 * Holds variable models in memory, keyed by unique id; lookup returns null for unknown ids instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using MasterModbus.Domain;
namespace MasterModbus.Data;

internal sealed class VariableModelRepository : IVariableModelRepository
{
	private readonly Dictionary<Guid, VariableModel> _models = new();

	public VariableModel GetByUniqueId(Guid modelUniqueId)
	{
		return _models.TryGetValue(modelUniqueId, out var model) ? model : null;
	}

	public void Add(VariableModel model)
	{
		// Dictionary.Add throws ArgumentException for an id already present.
		_models.Add(model.UniqueId, model);
	}

	public void RemoveByUniqueId(Guid variableUniqueId)
	{
		if (variableUniqueId == default)
		{
			throw new ArgumentNullException(nameof(variableUniqueId));
		}

		// An unknown id is ignored here; only the empty Guid is rejected above.
		_models.Remove(variableUniqueId);
	}

	public IEnumerable<VariableModel> GetAll()
	{
		return _models.Values;
	}
}
