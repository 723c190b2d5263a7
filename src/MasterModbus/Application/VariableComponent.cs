/*
 * Application-side service for a device's Modbus variables: it creates, removes and edits variable
 * models and keeps three collaborators in step. A change goes to the variable repository, to the
 * owning slave device (its variable id list and IsModified flag) and, for most operations, to the
 * output adapter, which is told about it. Edits to name, type, register, bit, register count and
 * function share one flow: the command is paired with the stored model, a caller-supplied validate
 * processor produces a result, and the model is updated only when that result fills every field.
 * Parse helpers turn raw input into numbers and throw InvalidOperationException with range text on
 * failure.
 */
using MasterModbus.Domain;

namespace MasterModbus.Application;

using BoundaryDataObjects;
using Properties;
using Variables;

    internal sealed class VariableComponent : IVariableComponent
    {
        /// <summary>
        /// Source of slave devices; most mutating methods load the device here to update its
        /// variable id list or raise IsModified.
        /// </summary>
        private readonly ISlaveDeviceRepository _deviceRepository;
        /// <summary>
        /// Store of VariableModel instances keyed by unique id; every model lookup in this class
        /// goes through it.
        /// </summary>
        private readonly IVariableModelRepository _variableModelRepository;
        /// <summary>
        /// Receives add and remove notices and change notifications, and also serves variable
        /// selection and name lookups by id.
        /// </summary>
        private readonly IOutputAdapter _outputAdapter;

        public VariableComponent(ISlaveDeviceRepository deviceRepository, IVariableModelRepository variableModelRepository, IOutputAdapter hostAdapter)
        {
            this._deviceRepository = deviceRepository;
            _variableModelRepository = variableModelRepository;
            this._outputAdapter = hostAdapter;
        }

        /// <summary>
        /// Creates a blank variable (new id, Boolean type, ModbusFunction.OxO3, default command
        /// binding, no name, register, comment or period), attaches it to the device and returns
        /// the snapshot that was sent to the adapter.
        /// </summary>
        public VariableModelData AddNewVariableToDevice(Guid deviceUniqueId)
        {
            var variableModel = new VariableModel(
                Guid.NewGuid(),
                null,
                VariableType.Boolean,
                null,
                null,
                ModbusFunction.OxO3,
                default,
                null);
            var variableModelData = VariableModelData.FromModel(variableModel);
            // The adapter sees the new variable before the repository or the device know it; this
            // path does not touch the device's IsModified flag.
            this._outputAdapter.AddVariable(variableModelData, deviceUniqueId);
            this._variableModelRepository.Add(variableModel);
            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            // The device stores only the id while the model lives in the repository, so later
            // lookups such as GetDeviceVariables need both steps.
            slaveDeviceModel.AddVariable(variableModel.UniqueId);

            return variableModelData;
        }

        /// <summary>
        /// Rebuilds a model from boundary data with its existing id and registers it in the
        /// repository and on the device; the output adapter is not told here.
        /// </summary>
        public void AddVariableToDevice(VariableModelData data, Guid deviceUniqueId)
        {
            var variableModel = new VariableModel(
                data.UniqueId,
                data.Name,
                data.Type,
                new VariableRegister(
                    data.Register,
                    data.Bit,
                    data.RegisterCount,
                    data.Type),
                data.Comment,
                data.Function,
                data.VariableAsCommand,
                Period.FromValue(data.Period))
            { ByChanging = data.ByChanging };

            this._variableModelRepository.Add(variableModel);
            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDeviceModel.AddVariable(variableModel.UniqueId);
        }

        /// <summary>
        /// Removal goes adapter first, then repository, then the device's id list, after which the
        /// device is flagged as modified.
        /// </summary>
        public void RemoveVariableFromDeviceByUniqueId(Guid variableUniqueId, Guid deviceUniqueId)
        {
            this._outputAdapter.RemoveVariableByUniqueId(variableUniqueId, deviceUniqueId);

            this._variableModelRepository.RemoveByUniqueId(variableUniqueId);
            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDeviceModel.RemoveVariableByUniqueId(variableUniqueId);
            slaveDeviceModel.IsModified = true;
        }

        public IEnumerable<VariableModelData> GetDeviceVariables(Guid deviceUniqueId)
        {
            // The device loads immediately, but Select is deferred, so each variable is fetched
            // from the repository only when the result is enumerated.
            var variablesIds = this._deviceRepository.LoadByUniqueId(deviceUniqueId).GetAllVariables();
            return variablesIds.Select(item =>
                VariableModelData.FromModel(this._variableModelRepository.GetByUniqueId(item)));
        }

        public VariableModelData GetVariable(Guid variableUniqueId)
        {
            // An empty id returns a placeholder record (empty name, Long type, zero numbers, empty
            // binding) without touching the repository.
            if (Equals(variableUniqueId, Guid.Empty))
            {
                return new VariableModelData(Guid.Empty, string.Empty, VariableType.Long, 0,
                    ModbusFunction.OxO3, 0, string.Empty, 0, Guid.Empty, false, 0);
            }

            VariableModel model = this._variableModelRepository.GetByUniqueId(variableUniqueId);
            return VariableModelData.FromModel(model);
        }

        public string GetVariableNameAsCommand(Guid variableAsCommandUId)
        {
            // The name is resolved through the output adapter rather than the repository; an
            // unknown id throws InvalidOperationException with no message.
            var variable = this._outputAdapter.GetVariableByUniqueId(variableAsCommandUId) ??
                           throw new InvalidOperationException();
            return variable.VariableName;
        }

        /// <summary>
        /// SetVariableName and the five setters below share one body, so the processor passed in
        /// decides which fields change, whatever the method name says.
        /// </summary>
        public void SetVariableName(ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor)
        {
            VariableModel? model = this._variableModelRepository.GetByUniqueId(changeValueCommand.VariableUid);
            // An unknown variable is ignored silently.
            if (model == null)
            {
                return;
            }

            // Pairs the raw command with the stored model so processors can read current values;
            // when BitAvailability is false, the bit text is replaced by the model's current bit.
            ChangeValueCommandWithVariableModel command =
                ChangeValueCommandWithVariableModel.From(changeValueCommand, model);
            // Validation failures come back as exceptions from the processor and reach the caller
            // with the model untouched.
            ChangeValueCommandResult result = validateValueProcessor.Handle(command);

            // A result is applied only when all six fields are set, so a chain that fills just the
            // register changes nothing.
            if (result.AreNoErrors())
            {
                // Only the model changes; the device's IsModified flag and the output adapter are
                // left as they were.
                UpdateModelFromCommandResult(model, result);
            }
        }

        /// <summary>
        /// Same flow as SetVariableName; only the supplied processor decides that the type changes.
        /// </summary>
        public void SetVariableType(ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor)
        {
            VariableModel? model = this._variableModelRepository.GetByUniqueId(changeValueCommand.VariableUid);
            if (model == null)
            {
                return;
            }

            ChangeValueCommandWithVariableModel command =
                ChangeValueCommandWithVariableModel.From(changeValueCommand, model);
            ChangeValueCommandResult result = validateValueProcessor.Handle(command);


            if (result.AreNoErrors())
            {
                UpdateModelFromCommandResult(model, result);
            }
        }

        /// <summary>
        /// Same flow; the register is updated only if the processor chain fills every field.
        /// </summary>
        public void SetVariableRegister(ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor)
        {
            VariableModel? model = this._variableModelRepository.GetByUniqueId(changeValueCommand.VariableUid);
            if (model == null)
            {
                return;
            }

            ChangeValueCommandWithVariableModel command =
                ChangeValueCommandWithVariableModel.From(changeValueCommand, model);
            ChangeValueCommandResult result = validateValueProcessor.Handle(command);

            if (result.AreNoErrors())
            {
                UpdateModelFromCommandResult(model, result);
            }
        }

        /// <summary>
        /// Same flow; pairing ChangeModbusFunctionProcessor with the others supplies the function.
        /// </summary>
        public void SetModbusFunction(ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor)
        {
            VariableModel? model = this._variableModelRepository.GetByUniqueId(changeValueCommand.VariableUid);
            if (model == null)
            {
                return;
            }

            ChangeValueCommandWithVariableModel command =
                ChangeValueCommandWithVariableModel.From(changeValueCommand, model);
            ChangeValueCommandResult result = validateValueProcessor.Handle(command);

            if (result.AreNoErrors())
            {
                UpdateModelFromCommandResult(model, result);
            }
        }

        /// <summary>
        /// Same flow; with BitAvailability false, the stored bit is re-parsed instead of the input.
        /// </summary>
        public void SetVariableBit(ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor)
        {
            VariableModel? model = this._variableModelRepository.GetByUniqueId(changeValueCommand.VariableUid);
            if (model == null)
            {
                return;
            }

            ChangeValueCommandWithVariableModel command =
                ChangeValueCommandWithVariableModel.From(changeValueCommand, model);
            ChangeValueCommandResult result = validateValueProcessor.Handle(command);

            if (result.AreNoErrors())
            {
                UpdateModelFromCommandResult(model, result);
            }
        }

        /// <summary>
        /// Same flow; the register count comes from the processors' combined result.
        /// </summary>
        public void SetVariableRegisterCount(ChangeValueCommand changeValueCommand,
            IValidateValueProcessor validateValueProcessor)
        {
            VariableModel? model = this._variableModelRepository.GetByUniqueId(changeValueCommand.VariableUid);
            if (model == null)
            {
                return;
            }

            ChangeValueCommandWithVariableModel command =
                ChangeValueCommandWithVariableModel.From(changeValueCommand, model);
            ChangeValueCommandResult result = validateValueProcessor.Handle(command);

            if (result.AreNoErrors())
            {
                UpdateModelFromCommandResult(model, result);
            }
        }

        public void ChangePollingPeriod(int period, Guid variableUniqueId, Guid deviceUniqueId)
        {
            // Accepts 10 through 65000 inclusive: 9 or 65001 throws with the range message, while
            // 10 and 65000 pass.
            if (period is < 10 or > 65000)
            {
                throw new InvalidOperationException(Resources.PeriodValueRange);
            }

            VariableModel variableModel = this._variableModelRepository.GetByUniqueId(variableUniqueId);

            var periodToChange = new Period(period);
            // Setting the current period again is a no-op, with no device flag and no
            // notification.
            if (variableModel.Period == periodToChange)
            {
                return;
            }

            variableModel.ChangePeriod(periodToChange);

            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDeviceModel.IsModified = true;

            // The adapter receives the raw integer, not the Period object.
            this._outputAdapter.NotifyOnVariablePeriodChanging(period, variableUniqueId,
                deviceUniqueId);
        }

        public void DisablePollingPeriod(Guid variableUniqueId, Guid deviceUniqueId)
        {
            VariableModel? variableModel = this._variableModelRepository.GetByUniqueId(variableUniqueId);
            // An already disabled period returns early; otherwise the period is disabled, the
            // device is flagged and the adapter is notified.
            if (variableModel.Period.Disabled)
            {
                return;
            }

            variableModel.ChangePeriod(
                Period.AsDisabled());

            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDeviceModel.IsModified = true;
            // The disable path reports -1 as the period, which lies outside the 10 to 65000 range
            // accepted by ChangePollingPeriod.
            this._outputAdapter.NotifyOnVariablePeriodChanging(-1, variableUniqueId,
                deviceUniqueId);
        }

        /// <summary>
        /// Lets the adapter pick a Boolean variable as this variable's command binding, stores the
        /// choice and returns its name, or null when the returned id is Guid.Empty.
        /// </summary>
        public string? SelectVariableAsCommand(Guid variableUniqueId, Guid deviceUniqueId)
        {
            // An empty variable id aborts with OperationCanceledException before any lookup.
            if (Equals(Guid.Empty, variableUniqueId))
            {
                throw new OperationCanceledException();
            }

            VariableModel? model = this._variableModelRepository.GetByUniqueId(variableUniqueId);

            // The criteria restrict the choice to Boolean variables with the VariableAsCommand
            // binding type.
            IEnumerable<BaseCriteriaData> GetCriterias()
            {
                yield return new VariableTypeCriteriaData(VariableType.Boolean);
                yield return new BindingTypeCriteriaData(BindingType.VariableAsCommand);
            }

            var selectedVariable = this._outputAdapter.SelectVariable(
                model.VariableAsCommand,
                GetCriterias()
            );
            // The old id is kept so the notification reports both bindings; notification and
            // IsModified happen even when the same variable is chosen again.
            Guid oldVar = model.VariableAsCommand;
            model.VariableAsCommand = selectedVariable.VariableUniqueId;

            this._outputAdapter.NotifyOnVariableAsCommandChanging(oldVar, selectedVariable.VariableUniqueId, variableUniqueId,
                deviceUniqueId);

            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDeviceModel.IsModified = true;

            return Equals(Guid.Empty, selectedVariable.VariableUniqueId) ? null : selectedVariable.VariableName;
        }

        public void SetVariableComment(string comment, Guid variableUniqueId, Guid deviceUniqueId)
        {
            // Up to 1000 characters are accepted; 1001 throws before the model is looked up.
            if (comment.Length > 1000)
            {
                throw new InvalidOperationException(Resources.CommentLength);
            }

            VariableModel? model = this._variableModelRepository.GetByUniqueId(variableUniqueId);
            // An unknown variable is skipped with no device flag and no notification.
            if (model == null)
            {
                return;
            }

            model.ChangeComment(comment);

            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDeviceModel.IsModified = true;
            this._outputAdapter.NotifyOnVariableCommentChanging(comment, variableUniqueId,
                deviceUniqueId);
        }

        public void SetWritingByChanging(bool byChanging, Guid variableUniqueId, Guid deviceUniqueId)
        {
            // The flag is not compared with its current value, so every call flags the device and
            // notifies the adapter.
            VariableModel variableModel =
                this._variableModelRepository.GetByUniqueId(variableUniqueId);
            variableModel.ByChanging = byChanging;

            var slaveDeviceModel = this._deviceRepository.LoadByUniqueId(deviceUniqueId);
            slaveDeviceModel.IsModified = true;
            this._outputAdapter.NotifyOnVariableByChanging(byChanging, variableUniqueId,
                deviceUniqueId);
        }

        public uint ParseRegister(object register, Guid variableGuid)
        {
            // The model is needed only to put the type's maximum register into the error text; an
            // unknown id throws before parsing.
            VariableModel model = this._variableModelRepository.GetByUniqueId(variableGuid) ??
                                  throw new InvalidOperationException();

            // uint parsing of the ToString text rejects negatives and non-numbers: "12" gives 12,
            // and "-1" or "abc" throws; no upper limit is checked here.
            if (!uint.TryParse(register.ToString(), out uint registerNumber))
            {
                throw new InvalidOperationException(string.Format(Resources.RegisterRange, 0,
                    model.Register.GetMaxRegister(model.Type)));
            }

            return registerNumber;
        }

        public uint ParseBit(object bit)
        {
            // The message quotes 0 to VariableRegister.MaxBitNumber, but only parsability is
            // checked.
            if (!uint.TryParse(bit.ToString(), out uint bitNumber))
            {
                throw new InvalidOperationException(string.Format(Resources.BitRange, 0, VariableRegister.MaxBitNumber));
            }

            return bitNumber;
        }

        public int ParsePeriod(object period)
        {
            // No range check here; ChangePollingPeriod enforces 10 to 65000.
            if (!int.TryParse(period.ToString(), out int periodValue))
            {
                throw new InvalidOperationException(Resources.PeriodValueRange);
            }

            return periodValue;
        }

        /// <summary>
        /// Turns an ArgumentOutOfRangeException from the VariableRegister constructor into an
        /// InvalidOperationException with resource text, chosen by the parameter the exception
        /// names.
        /// </summary>
        private void ValidateRegister(uint register, int count, uint bit, VariableType type, out VariableRegister variableRegister)
        {
            try
            {
                variableRegister = new VariableRegister(register, bit, count, type);
            }
            catch (ArgumentOutOfRangeException ex) when (ex.ParamName == nameof(VariableRegister.Address))
            {
                throw new InvalidOperationException(string.Format(Resources.RegisterRange, 0,
                    VariableRegister.GetMaxRegister(count, type)));
            }
            catch (ArgumentOutOfRangeException ex) when (ex.ParamName == nameof(VariableRegister.BitNumber))
            {
                throw new InvalidOperationException(Resources.BitRange);
            }
        }

        /// <summary>
        /// Every result field must be set, which AreNoErrors ensures for the callers; otherwise
        /// InvalidOperationException is thrown.
        /// </summary>
        private static void UpdateModelFromCommandResult(VariableModel model, ChangeValueCommandResult result)
        {
            model.ChangeName(result.Name ?? throw new InvalidOperationException());
            VariableType type = result.VariableType ?? throw new InvalidOperationException();

            // The register is built with the result's type before ChangeType runs, so it is
            // constructed against the new type rather than the model's old one.
            model.ChangeRegister(new VariableRegister(
                result.Register ?? throw new InvalidOperationException(),
                result.Bit ?? throw new InvalidOperationException(),
                result.RegisterCount ?? throw new InvalidOperationException(), type));
            model.ChangeFunction(result.Function ?? throw new InvalidOperationException());
            model.ChangeType(type);
        }
    }
