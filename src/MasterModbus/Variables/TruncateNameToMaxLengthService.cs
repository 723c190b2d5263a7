/*
 * Cuts names longer than 200 characters down to their first 200.
 */
using System;

namespace MasterModbus.Application.Variables
{
    public sealed class TruncateNameToMaxLengthService : ITruncateNameToMaxLengthService
    {
        private const int MaxNameLength = 200;

        public string Truncate(string name)
        {
            if(name == null)
                throw new ArgumentNullException(nameof(name));

            if(name.Length <= MaxNameLength)
                return name;

            // For a 250-character name, Remove(200, 50) drops the last 50 characters, leaving
            // exactly 200.
            return name.Remove(MaxNameLength, name.Length - MaxNameLength);
        }
    }
}
