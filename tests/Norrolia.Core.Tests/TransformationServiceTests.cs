using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class TransformationServiceTests : IDisposable
{
    private readonly TransformationService _service = new();

    public void Dispose() => TransformationService.HasProAccess = null;

    [Fact]
    public void RefusedWithoutProAccess()
    {
        var result = _service.Apply("majuscule", "abc");

        Assert.False(result.Success);
        Assert.Equal("Cette fonctionnalité est réservée aux abonnés Pro.", result.Error);
    }

    [Theory]
    [InlineData("majuscule", "Été 2024", "ÉTÉ 2024")]
    [InlineData("minuscule", "Été 2024", "été 2024")]
    [InlineData("trim", "  a b  ", "a b")]
    [InlineData("normalize", "a \t b\r\nc", "a b c")]
    [InlineData("base64_encode", "café", "Y2Fmw6k=")]
    [InlineData("base64_decode", "Y2Fmw6k=", "café")]
    [InlineData("url_encode", "a b&c", "a%20b%26c")]
    [InlineData("url_decode", "a%20b+c", "a b+c")]
    [InlineData("json_format", "{\"a\": [1,2], \"b\":\"é\"}", "{\n  \"a\": [\n    1,\n    2\n  ],\n  \"b\": \"é\"\n}")]
    [InlineData("json_minify", "{\n  \"a\": [ 1, 2 ],\n  \"b\": \"x y\"\n}", "{\"a\":[1,2],\"b\":\"x y\"}")]
    public void EachTransformRewritesTheText(string id, string text, string expected)
    {
        TransformationService.HasProAccess = () => true;

        var result = _service.Apply(id, text);

        Assert.True(result.Success, result.Error);
        Assert.Equal(expected.Replace("\n", Environment.NewLine), result.Text);
    }

    [Fact]
    public void UnknownIdEmptyTextAndInvalidInputFail()
    {
        TransformationService.HasProAccess = () => true;

        Assert.Equal("Transformation inconnue : rot13", _service.Apply("rot13", "abc").Error);
        Assert.Equal("Aucun texte à transformer.", _service.Apply("trim", "").Error);
        Assert.Equal("JSON invalide.", _service.Apply("json_format", "{\"a\":").Error);
        Assert.Equal("JSON invalide.", _service.Apply("json_minify", "pas du json").Error);
        Assert.Equal("Base64 invalide.", _service.Apply("base64_decode", "@@@").Error);
    }
}
