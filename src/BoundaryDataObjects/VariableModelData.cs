/*
 * Immutable boundary copy of one Modbus variable: name, data type, register address, register
 * count and bit, Modbus function, polling period, comment, write-on-change flag and the id of the
 * variable used as its command. FromModel flattens a domain VariableModel, whose register and
 * period are composite values, into these plain fields.
 */
using System;
using MasterModbus.Domain;

namespace MasterModbus.Application.BoundaryDataObjects
{
    public sealed class VariableModelData
    {
        public VariableModelData(
            Guid uniqueId,
            string name,
            VariableType type,
            uint register,
            ModbusFunction function,
            int period,
            string comment,
            uint bit,
            Guid variableAsCommand,
            bool byChanging,
            int registerCount)
        {
            UniqueId = uniqueId;
            Name = name;
            Type = type;
            Register = register;
            Function = function;
            Period = period;
            Comment = comment;
            Bit = bit;
            VariableAsCommand = variableAsCommand;
            ByChanging = byChanging;
            RegisterCount = registerCount;
        }

        public Guid UniqueId { get; }

        public string Name { get; }

        public VariableType Type { get; }

        public uint Register { get; }

        public ModbusFunction Function { get; }

        public int Period { get; }

        public string Comment { get; }

        public uint Bit { get; }

        public Guid VariableAsCommand { get; }

        public bool ByChanging { get; }

        public int RegisterCount { get; }

        /// <summary>
        /// Throws on a null model. The register splits into Address, BitNumber and Count; a
        /// disabled period is written as -1, so a model with a disabled period gives Period == -1,
        /// while an enabled period of 1000 gives 1000.
        /// </summary>
        internal static VariableModelData FromModel(VariableModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            return new VariableModelData(
                model.UniqueId,
                model.Name,
                model.Type,
                model.Register.Address,
                model.Function,
                model.Period.Disabled ? -1 : model.Period.Value,
                model.Comment,
                model.Register.BitNumber,
                model.VariableAsCommand,
                model.ByChanging,
                model.Register.Count);
        }
    }
}
