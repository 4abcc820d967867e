/*
 * Checks that EnumUtil<TraceLevel>.Parse accepts an exact member name and throws ArgumentException
 * for a wrong-case or unknown name.
 */
using System.Diagnostics;
using CoreLogCollector.DataModel.Util;
using Xunit;

public class EnumUtilTests
{
    [Fact]
    public void ParsesMemberName()
    {
        Assert.Equal(TraceLevel.Warning, EnumUtil<TraceLevel>.Parse("Warning"));
    }

    [Theory]
    [InlineData("warning")]
    [InlineData("Loud")]
    public void WrongCaseOrUnknownNameThrows(string name)
    {
        // So a LEVEL argument must match the member's case exactly, as in "Warning".
        Assert.Throws<ArgumentException>(() => EnumUtil<TraceLevel>.Parse(name));
    }
}
