/*
 * Message for a value change that broke a rule; its text must not be null.
 */
using System;

namespace MasterModbus.Application.Variables
{
    public sealed class ValidationMessage : IChangeValueMessage
    {
        public ValidationMessage(string text)
        {
            Text = text ?? throw new ArgumentNullException(nameof(text));
        }

        public string Text { get; }
    }
}
