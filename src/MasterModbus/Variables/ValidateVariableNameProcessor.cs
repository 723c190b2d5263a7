/*
 * Chain step for renaming a variable: it rejects blank names, truncates long ones to the allowed
 * length, collects messages about truncation and duplicate names, then marks the device modified
 * and notifies the output adapter with the truncated name. The wrapped processor is optional and
 * runs first; when it returns a result, that result is extended with the name and the messages,
 * otherwise a new one is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MasterModbus.Application.BoundaryDataObjects;
using MasterModbus.Domain;
using MasterModbus.Properties;

namespace MasterModbus.Application.Variables
{
    public sealed class ValidateVariableNameProcessor : IValidateValueProcessor
    {
        private readonly IValidateValueProcessor _next;
        private readonly ISlaveDeviceRepository _deviceRepository;
        private readonly IVariableModelRepository _variableModelRepository;
        private readonly IOutputAdapter _outputAdapter;
        private readonly ITruncateNameToMaxLengthService _truncateNameToMaxLengthService;

        public ValidateVariableNameProcessor(
            ISlaveDeviceRepository deviceRepository,
            IVariableModelRepository variableModelRepository,
            IOutputAdapter outputAdapter,
            ITruncateNameToMaxLengthService truncateNameToMaxLengthService,
            IValidateValueProcessor next = null)
        {
            _variableModelRepository = variableModelRepository ?? throw new ArgumentNullException(nameof(variableModelRepository));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _outputAdapter = outputAdapter ?? throw new ArgumentNullException(nameof(outputAdapter));
            _truncateNameToMaxLengthService = truncateNameToMaxLengthService ?? throw new ArgumentNullException(nameof(truncateNameToMaxLengthService));
            _next = next;
        }

        public ChangeValueCommandResult Handle(
            ChangeValueCommandWithVariableModel command)
        {
            // Runs before the blank check, so an exception from the wrapped step comes before the
            // name error.
            var result = _next?.Handle(command);

            // Null, empty and whitespace-only names throw before anything is flagged or notified.
            if (string.IsNullOrWhiteSpace(command.Name))
                throw new InvalidOperationException(Resources.VariableNameInvalid);

            var normalizedName = _truncateNameToMaxLengthService.Truncate(command.Name);

            var messages = new List<IChangeValueMessage>();

            // An informational message is added only when truncation actually shortened the name.
            if (!string.Equals(command.Name, normalizedName, StringComparison.CurrentCulture))
                messages.Add(new InformationalMessage(Resources.VariableNameMustBeLess200Characters));

            // Searches every variable in the repository, not just this device's, skipping the
            // variable being renamed so that keeping its own name is no conflict. Names compare by
            // current culture; a duplicate adds a validation message but does not stop the rename.
            if (_variableModelRepository
                .GetAll()
                .Where(variableModel => !variableModel.UniqueId.Equals(command.VariableUid))
                .Any(variableModel => string.Equals(
                    variableModel.Name,
                    normalizedName,
                    StringComparison.CurrentCulture)))
            {
                messages.Add(new ValidationMessage(Resources.NameVariableIsAlreadyUsed));
            }

            // The device is flagged and the adapter notified even when messages were collected.
            _deviceRepository
                .LoadByUniqueId(command.DeviceUid)
                .IsModified = true;

            _outputAdapter.NotifyOnVariableNameChanging(
                normalizedName,
                command.VariableUid,
                command.DeviceUid);

            // New messages go after any already in the result; when there are none, the new ones
            // become the whole list.
            if (result != null)
            {
                result.Name = normalizedName;
                result.Messages = result.Messages
                    ?.Concat(messages)
                    .ToArray() ?? messages.ToArray();
            }

            return result ?? new ChangeValueCommandResult
            {
                Name = normalizedName,
                Messages = messages
            };
        }
    }
}
