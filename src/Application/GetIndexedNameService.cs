/*
 * Builds a name that does not clash with existing names by appending "-N" to a base name. Names
 * are compared with all spaces removed, so "Pump 1" and "Pump1" count as equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MasterModbus.Application
{
	public sealed class GetIndexedNameService
	{
		public string Get(IEnumerable<string> names, string baseName)
		{
			var namesWithoutWhitespaces = names.Select(n => n.Replace(" ", string.Empty)).ToList();
			if (!namesWithoutWhitespaces.Any(n => string.Equals(n, baseName.Replace(" ", string.Empty), StringComparison.CurrentCulture)))
			{
				return baseName;
			}

			// Example: names "Pump", "Pump-1" and "Pump-3" with base "Pump" give the used numbers
			// 1 and 3, so the result is "Pump-2".
			var freeNameIndex = FindFreeIndexInNames(namesWithoutWhitespaces, baseName);
			return $"{baseName}-{freeNameIndex}";
		}

		public string GetWithStartIndex(int startIndex, IEnumerable<string> names, string baseName)
		{
			if (startIndex <= 0)
			{
				return Get(names, baseName);
			}

			var baseNameWithIndex = $"{baseName}-{startIndex}";
			var namesWithoutWhitespaces = names.Select(n => n.Replace(" ", string.Empty)).ToList();
			// The start index itself is tried first; if "Pump-5" and "Pump-6" are both taken, the
			// search continues from 5 and returns "Pump-7".
			if (!namesWithoutWhitespaces.Any(n => string.Equals(n, baseNameWithIndex.Replace(" ", string.Empty), StringComparison.CurrentCulture)))
			{
				return baseNameWithIndex;
			}

			var freeNameIndex = FindFreeIndexInNames(namesWithoutWhitespaces, baseName, startIndex);
			return $"{baseName}-{freeNameIndex}";
		}

		private static int FindFreeIndexInNames(IEnumerable<string> namesWithoutWhitespaces, string baseName, int startIndex = 1)
		{
			baseName = baseName.Replace(" ", string.Empty);
			// The pattern is not anchored, so any name containing the base, a dash and digits is
			// considered; remainders that do not parse as integers are dropped.
			var numbers = namesWithoutWhitespaces
				.Where(n => Regex.IsMatch(n, $@"{Regex.Escape(baseName)}-\d+", RegexOptions.Compiled))
				.Select(n => int.TryParse(n.Replace($"{baseName}-", string.Empty), out var result) ? result : -1)
				.Where(number => number >= 0)
				.OrderBy(item => item)
				.ToList();
			for (var freeIndex = startIndex; freeIndex < 99999; freeIndex++)
			{
				if (numbers.IndexOf(freeIndex) < 0)
				{
					return freeIndex;
				}
			}

			// Reached only when every index from the start up to 99998 is taken.
			return 0;
		}
	}
}
