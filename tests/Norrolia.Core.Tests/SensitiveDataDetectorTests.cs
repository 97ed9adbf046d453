using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class SensitiveDataDetectorTests
{
    private readonly SensitiveDataDetector _detector = new();

    [Fact]
    public void LuhnValidCardIsFoundOnceAsCreditCard()
    {
        var result = _detector.Analyze("Ma carte : 4111111111111111 merci");

        var match = Assert.Single(result.Matches);
        Assert.Equal((SensitiveDataType.CreditCard, DetectionConfidence.High, "4111111111111111"),
            (match.Type, match.Confidence, match.MatchedText));
        Assert.Equal(SensitiveDataType.CreditCard, result.PrimaryType);
        Assert.DoesNotContain(_detector.Analyze("4111111111111112").Matches, m => m.Type == SensitiveDataType.CreditCard);
    }

    [Fact]
    public void IbanNeedsGoodCheckDigits()
    {
        Assert.Equal(SensitiveDataType.IBAN, _detector.Analyze("IBAN FR76 3000 6000 0112 3456 7890 189").PrimaryType);
        Assert.DoesNotContain(_detector.Analyze("IBAN FR77 3000 6000 0112 3456 7890 189").Matches, m => m.Type == SensitiveDataType.IBAN);
    }

    [Theory]
    [InlineData("clé sk-abcdefghijklmnopqrstuvwxyz0123456789", SensitiveDataType.ApiKey, "sk-abcdefghijklmnopqrstuvwxyz0123456789")]
    [InlineData("password: hunter2hunter", SensitiveDataType.Password, "password: hunter2hunter")]
    [InlineData("-----BEGIN RSA PRIVATE KEY-----", SensitiveDataType.TokenCrypto, "-----BEGIN RSA PRIVATE KEY-----")]
    [InlineData("Authorization: Bearer abcdefgh.ijklmnop.qrstuvwx", SensitiveDataType.TokenCrypto, "abcdefgh.ijklmnop.qrstuvwx")]
    [InlineData("license: abc123-def", SensitiveDataType.LicenceLogiciel, "abc123-def")]
    [InlineData("clé ABCD1-EFGH2-IJKL3", SensitiveDataType.LicenceLogiciel, "ABCD1-EFGH2-IJKL3")]
    [InlineData("code Tr0ub4dor&3xyz", SensitiveDataType.ApiKey, "Tr0ub4dor&3xyz")]
    public void EachKindIsFound(string text, SensitiveDataType type, string matched)
    {
        var match = Assert.Single(_detector.Analyze(text).Matches);

        Assert.Equal((type, matched), (match.Type, match.MatchedText));
    }

    [Fact]
    public void PrimaryTypeFollowsTheHighestConfidenceBeforeLength()
    {
        var result = _detector.Analyze("license: abcd-efgh-ijkl-mnop-qrst-uvwx-yzab\n-----BEGIN CERTIFICATE-----");

        Assert.Equal(2, result.Matches.Count);
        Assert.Equal(SensitiveDataType.TokenCrypto, result.PrimaryType);
        Assert.Equal(DetectionConfidence.High, result.HighestConfidence);
    }

    [Theory]
    [InlineData("Bonjour, on se retrouve demain à midi pour le déjeuner.")]
    [InlineData("license: premium")]
    [InlineData("Informations importantes : rendez-vous à 9 h.")]
    [InlineData("CONFIDENTIEL : commande 20241215 expédiée.")]
    [InlineData("")]
    public void PlainTextReportsNothing(string text)
    {
        var result = _detector.Analyze(text);

        Assert.False(result.IsSensitive);
        Assert.Equal(SensitiveDataType.None, result.PrimaryType);
    }
}
