/*
 * Validate processors turn a raw variable edit into a ChangeValueCommandResult, each filling only
 * the fields it handles. The parse processors wrap an optional next processor, run it first and
 * then add their own parsed value. AndValidateProcessor runs several processors side by side,
 * gathers their error messages and merges the successful results with Combine.
 * ChangeValueCommandWithVariableModel adds the stored model to the raw command so processors can
 * read current values, and a result counts as complete only when all six value fields are set.
 */
using MasterModbus.Domain;

namespace MasterModbus.Application.Variables;

using BoundaryDataObjects;

public sealed class AndValidateProcessor : IValidateValueProcessor
{
    private readonly IValidateValueProcessor[] _processors;

    public AndValidateProcessor(params IValidateValueProcessor[] processors)
    {
        _processors = processors;
    }

    public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
    {
        // Each processor runs on the same command, and exceptions are caught as messages so that
        // every failure is gathered, not just the first.
        var validationResult = _processors.Select<IValidateValueProcessor, (ChangeValueCommandResult? Result, string? Message)>(item =>
        {
            try
            {
                return (item.Handle(command), null);
            }
            catch (Exception ex)
            {
                return (null, ex.Message);
            }
        }).ToList();

        var errors = validationResult.Select(item => item.Message).Where(item => item != null).ToList();
            
        // Any single failure rejects the whole edit, even if the other processors succeeded; the
        // messages are joined by newlines.
        if (errors.Count > 0)
        {
            throw new InvalidOperationException(string.Join(Environment.NewLine, errors));
        }
        else
        {
            // With no errors every result is non-null, which the ! relies on; an empty processor
            // list reaches Combine with no results, where Aggregate throws
            // InvalidOperationException.
            return ChangeValueCommandResult.Combine(validationResult.Select(item => item.Result).ToArray()!);
        }
    }
}
    
public sealed class ChangeModbusFunctionProcessor : IValidateValueProcessor
{
    /// <summary>
    /// Supplies only the Modbus function, copied from the command without checks.
    /// </summary>
    public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
    {
        return new ChangeValueCommandResult
        {
            Function = command.FunctionValue
        };
    }
}

/// <summary>
/// The raw edit as entered, with register and bit still as unparsed text; BitAvailability controls
/// whether the entered bit is used (see From below).
/// </summary>
public class ChangeValueCommand
{
    public VariableType Type { get; }
    public string? Name { get; }
    public string? Register { get; }
    public int RegisterCount { get; }
    public string? Bit { get; }
    public ModbusFunction FunctionValue { get; }
    public Guid VariableUid { get; }
    public Guid DeviceUid { get; }
    public bool BitAvailability { get; }

    public ChangeValueCommand(VariableType type, string? name, string? register, int registerCount, string? bit,
        ModbusFunction functionValue, Guid variableUid, Guid deviceUid, bool bitAvailability)
    {
        Type = type;
        Name = name;
        Register = register;
        RegisterCount = registerCount;
        Bit = bit;
        FunctionValue = functionValue;
        VariableUid = variableUid;
        DeviceUid = deviceUid;
        BitAvailability = bitAvailability;
    }
}

/// <summary>
/// A null field means no processor set it.
/// </summary>
public sealed class ChangeValueCommandResult
{
    public string? Name { get; set; }
    public uint? Register { get; set; }
    public uint? Bit { get; set; }
    public int? RegisterCount { get; set; }
    public ModbusFunction? Function { get; set; }
    public VariableType? VariableType { get; set; }
    public IReadOnlyCollection<IChangeValueMessage>? Messages { get; set; }

    /// <summary>
    /// Messages are not considered; only the six value fields must all be present.
    /// </summary>
    public bool AreNoErrors()
    {
        return Name is not null &&
               Register is not null &&
               Bit is not null &&
               RegisterCount is not null &&
               Function is not null &&
               VariableType is not null;
    }

    /// <summary>
    /// Merges field by field, allowing each field from at most one result: {Register=5} with
    /// {Bit=3} gives Register 5 and Bit 3, while two results that both set Register throw. Messages
    /// from all results are concatenated.
    /// </summary>
    public static ChangeValueCommandResult Combine(params ChangeValueCommandResult[] results)
    {
        return new ChangeValueCommandResult
        {
            Name = results.Select(item => item.Name).Aggregate((x, y) => TakeSingle(x, y)),
            Register = results.Select(item => item.Register)
                .Aggregate((x, y) => TakeSingle(x, y)),
            Bit = results.Select(item => item.Bit).Aggregate((x, y) => TakeSingle(x, y)),
            RegisterCount = results.Select(item => item.RegisterCount)
                .Aggregate((x, y) => TakeSingle(x, y)),
            Function = results.Select(item => item.Function)
                .Aggregate((x, y) => TakeSingle(x, y)),
            VariableType = results.Select(item => item.VariableType)
                .Aggregate((x, y) => TakeSingle(x, y)),
            Messages = results.Where(item => item.Messages is not null).SelectMany(item => item.Messages!).ToArray(),
        };
    }

    /// <summary>
    /// Returns whichever value is non-null; if both are set it throws, and if both are null it
    /// returns null.
    /// </summary>
    private static T TakeSingle<T>(T x, T y)
    {
        if (x is not null && y is not null)
        {
            throw new InvalidOperationException();
        }

        return x ?? y;
    }
}

public class ChangeValueCommandWithVariableModel : ChangeValueCommand
{
    public VariableModel Variable { get; }

    private ChangeValueCommandWithVariableModel(VariableType type, string? name, string? register, int registerCount,
        string? bit, ModbusFunction functionValue, Guid variableUid, Guid deviceUid, bool bitAvailability,
        VariableModel variable)
        : base(type, name, register, registerCount, bit, functionValue, variableUid, deviceUid, bitAvailability)
    {
        Variable = variable;
    }

    internal static ChangeValueCommandWithVariableModel From(ChangeValueCommand command, VariableModel variable)
    {
        // The variable id comes from the model; with BitAvailability false, the bit becomes the
        // model's current bit number as text, so the bit parser re-reads the existing value.
        return new ChangeValueCommandWithVariableModel(command.Type, command.Name, command.Register,
            command.RegisterCount,
            command.BitAvailability ? command.Bit : variable.Register.BitNumber.ToString(), command.FunctionValue,
            variable.UniqueId,
            command.DeviceUid, command.BitAvailability, variable);
    }
}

public sealed class ChangeVariableTypeProcessor : IValidateValueProcessor
{
    public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
    {
        // Supplies only the variable type from the command.
        return new ChangeValueCommandResult
        {
            VariableType = command.Type
        };
    }
}


public sealed class InformationalMessage : IChangeValueMessage
{
    public string Text { get; }

    public InformationalMessage(string text)
    {
        // Null text throws ArgumentNullException.
        Text = text ?? throw new ArgumentNullException(nameof(text));
    }
}


public sealed class ParseBitCommandProcessor : IValidateValueProcessor
{
    private readonly IValidateValueProcessor? _next;

    public ParseBitCommandProcessor(IValidateValueProcessor? next = null)
    {
        _next = next;
    }

    public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
    {
        // Runs the next processor first, so its exception propagates before the bit is parsed.
        var res = _next?.Handle(command);

        // Null, non-numeric or negative text such as "-2" fails uint parsing; the maximum bit
        // appears only in the message.
        if (!uint.TryParse(command.Bit, out uint bitNumber))
        {
            throw new InvalidOperationException(string.Format(Properties.Resources.BitRange, 0, VariableRegister.MaxBitNumber));
        }

        if (res is not null)
        {
            // Writes straight onto the inner result, overwriting any Bit it held, without going
            // through TakeSingle.
            res.Bit = bitNumber;
        }

        return res ?? new ChangeValueCommandResult
        {
            Bit = bitNumber
        };
    }
}

public sealed class ParseRegisterCommandProcessor : IValidateValueProcessor
{
    private readonly IValidateValueProcessor? _next;

    public ParseRegisterCommandProcessor(IValidateValueProcessor? next = null)
    {
        _next = next;
    }

    public ChangeValueCommandResult Handle(ChangeValueCommandWithVariableModel command)
    {
        // Same decorator order as the bit parser: the next processor runs before the register is
        // parsed.
        var res = _next?.Handle(command);

        if (!uint.TryParse(command.Register, out uint registerNumber))
        {
            // The maximum shown comes from the stored model's current type, not the command's
            // type.
            throw new InvalidOperationException(string.Format(Properties.Resources.RegisterRange, 0,
                command.Variable.Register.GetMaxRegister(command.Variable.Type)));
        }

        if (res is not null)
        {
            res.Register = registerNumber;
        }

        return res ?? new ChangeValueCommandResult
        {
            Register = registerNumber
        };
    }
}
