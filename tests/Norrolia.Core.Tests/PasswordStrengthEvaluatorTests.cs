using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class PasswordStrengthEvaluatorTests
{
    [Theory]
    [InlineData("chat", PasswordStrength.Faible)]
    [InlineData("bonjourmonde", PasswordStrength.Correct)]
    [InlineData("Tr0ub4dor&3Xyz!", PasswordStrength.Fort)]
    public void EachLevel(string password, PasswordStrength expected)
        => Assert.Equal(expected, PasswordStrengthEvaluator.Evaluate(password));

    [Theory]
    [InlineData("ZZZZZZZZZZZZZZZZZZZZ")]
    [InlineData("Tr0ub4dor&3Xyz!abcd")]
    [InlineData("Tr0ub4dor&3Xyz!9876")]
    public void RepeatedCharacterOrFourLongRunIsWeak(string password)
        => Assert.Equal(PasswordStrength.Faible, PasswordStrengthEvaluator.Evaluate(password));
}
