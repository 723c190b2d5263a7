/*
 * Checks the VariableRegister constructor's limits directly. It covers which register counts each
 * variable type allows, the highest start address for each type and count, and the highest bit
 * number.
 */
using MasterModbus.Domain;

namespace MasterModbus.Tests;

// The register rules that every variable edit rests on.
public class VariableRegisterTests
{
    [Theory]
    [InlineData(VariableType.Boolean, 1, true)]
    [InlineData(VariableType.Boolean, 2, false)]
    [InlineData(VariableType.Long, 1, true)]
    [InlineData(VariableType.Long, 2, true)]
    [InlineData(VariableType.Float, 1, false)]
    [InlineData(VariableType.Float, 2, true)]
    [InlineData(VariableType.Long, 3, false)]
    public void A_type_allows_only_its_register_counts(VariableType type, int count, bool allowed)
    {
        // The arguments are register address, bit number, count and type, in the order the other
        // tests use too.
        var create = () => new VariableRegister(0, 0, count, type);

        if (allowed)
        {
            Assert.Equal(count, create().Count);
        }
        else
        {
            // A refused count names Count as the parameter, so the test checks which rule failed,
            // not only that one did.
            Assert.Equal(nameof(VariableRegister.Count), Assert.Throws<ArgumentOutOfRangeException>(create).ParamName);
        }
    }

    [Theory]
    [InlineData(VariableType.Boolean, 1, 4095u)]
    [InlineData(VariableType.Long, 1, 65535u)]
    [InlineData(VariableType.Long, 2, 65534u)]
    [InlineData(VariableType.Float, 2, 65534u)]
    public void The_highest_register_depends_on_count_and_type(VariableType type, int count, uint highest)
    {
        // Each row's highest address is accepted and the next one refused. With two registers the
        // highest start, 65534, is one lower than with one register, 65535.
        Assert.Equal(highest, new VariableRegister(highest, 0, count, type).Address);
        var beyond = Assert.Throws<ArgumentOutOfRangeException>(() => new VariableRegister(highest + 1, 0, count, type));
        Assert.Equal(nameof(VariableRegister.Address), beyond.ParamName);
    }

    [Fact]
    public void A_bit_over_15_is_refused()
    {
        Assert.Equal(15u, new VariableRegister(0, 15, 1, VariableType.Boolean).BitNumber);
        var tooHigh = Assert.Throws<ArgumentOutOfRangeException>(() => new VariableRegister(0, 16, 1, VariableType.Boolean));
        Assert.Equal(nameof(VariableRegister.BitNumber), tooHigh.ParamName);
    }
}
