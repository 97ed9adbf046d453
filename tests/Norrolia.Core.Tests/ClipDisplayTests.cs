using Norrolia.Core.Models;
using Xunit;

namespace Norrolia.Core.Tests;

public class ClipDisplayTests
{
    [Theory]
    [InlineData("4111 1111 1111 1111", "CB", "•••• 1111")]
    [InlineData("FR76 3000 6000 0112 3456 7890 189", "IBAN", "FR76 •••••• 0189")]
    public void CardOrIbanContentIsFlaggedAndMasked(string content, string type, string masked)
    {
        var clip = new ClipItem { Content = content };

        Assert.True(clip.IsSensitive);
        Assert.Equal(type, clip.SensitiveType);
        Assert.Equal(masked, clip.MaskedContent);
    }

    [Theory]
    [InlineData("2FA", "123456", "••••••••")]
    [InlineData("inconnu", "abcdefghijkl", "abc••••jkl")]
    [InlineData("CB", "ENC:Zm9v", "ENC:Zm9v")]
    public void SensitiveContentIsMaskedPerType(string type, string content, string masked)
    {
        var clip = new ClipItem { IsSensitive = true, SensitiveType = type, Content = content };

        Assert.Equal(masked, clip.MaskedContent);
    }

    [Fact]
    public void LongTextIsFlattenedAndCutAndImagesShowTheirLabel()
    {
        var clip = new ClipItem { Content = "a\nb" + new string('c', 250) };
        Assert.Equal("a b" + new string('c', 197) + "…", clip.MaskedContent);

        var image = new ClipItem { ContentType = ClipContentType.Image, Content = "4111111111111111", ImageWidth = 640, ImageHeight = 480 };
        Assert.False(image.IsSensitive);
        Assert.Equal("Image 640 × 480", image.MaskedContent);
    }

    [Theory]
    [InlineData(SecureNoteCategory.MotDePasse, "secret", "●●●●●●")]
    [InlineData(SecureNoteCategory.MotDePasse, "", "●●●●")]
    [InlineData(SecureNoteCategory.TokenCrypto, "abcdefghijklmnopqrst", "●●●●●●●●●●●●●●●●")]
    [InlineData(SecureNoteCategory.CleApi, "sk-1234567890abcd", "sk-1…abcd")]
    [InlineData(SecureNoteCategory.CleApi, "court", "*****")]
    [InlineData(SecureNoteCategory.IBAN, "FR7630006000011234567890189", "FR76 ···· 0189")]
    [InlineData(SecureNoteCategory.CarteBancaire, "4111111111111111", "···· 1111")]
    [InlineData(SecureNoteCategory.Email, "moi@exemple.fr", "moi@exemple.fr")]
    public void SecureNoteIsMaskedPerCategory(SecureNoteCategory category, string content, string masked)
        => Assert.Equal(masked, new SecureNote { Category = category, Content = content }.MaskedContent);

    [Fact]
    public void CategoryTextRoundTripsAndUnknownTextIsAPassword()
    {
        foreach (var category in Enum.GetValues<SecureNoteCategory>())
            Assert.Equal(category, SecureNote.ParseCategory(SecureNote.CategoryToString(category)));

        Assert.Equal(SecureNoteCategory.MotDePasse, SecureNote.ParseCategory("INCONNU"));
    }
}
