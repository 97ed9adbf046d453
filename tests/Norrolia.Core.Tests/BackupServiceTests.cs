using System.Text;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Xunit;
using static Norrolia.Core.Services.BackupCryptoService;

namespace Norrolia.Core.Tests;

public class BackupServiceTests
{
    private const string Password = "phrase de passe";

    private static readonly DateTime Copied = new(2025, 3, 14, 9, 26, 53, DateTimeKind.Local);

    private static readonly List<BackupImage> Images =
        [new BackupImage { Png = [1, 2, 3], Thumbnail = [4], Width = 2, Height = 1, Hash = "h" }];

    private static BackupRoot RoundTrip(bool includeImages, AppSettings settings)
    {
        var clips = new List<ClipItem>
        {
            new() { Content = "Bonjour", Timestamp = Copied, IsPinned = true },
            new() { Content = "4111 1111 1111 1111", Timestamp = Copied },
        };
        var snippets = new List<SnippetItem>
        {
            new() { Title = "Signature", Shortcut = ";sig", Content = "Cordialement", CreatedAt = Copied },
        };
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        BackupService.WriteBackupFile(path, BackupService.BuildBackupBytes(clips, snippets, settings, Password, includeImages, Images));
        try
        {
            return BackupService.ParseAndValidate(File.ReadAllBytes(path), Password);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ClipsSnippetsSettingsAndImagesComeBack()
    {
        var root = RoundTrip(includeImages: true, new AppSettings { HistoryLimit = 42 });

        var clips = BackupService.ToClipItems(root.Sections.Clips);
        Assert.Equal(["Bonjour", "4111 1111 1111 1111"], clips.Select(c => c.Content));
        Assert.True(clips[0].IsPinned);
        Assert.False(clips[0].IsSensitive);
        Assert.True(clips[1].IsSensitive);
        Assert.Equal("CB", clips[1].SensitiveType);
        Assert.All(clips, c => Assert.Equal(Copied, c.Timestamp));

        var snippet = Assert.Single(BackupService.ToSnippetItems(root.Sections.Snippets));
        Assert.Equal((";sig", "Cordialement", Copied), (snippet.Shortcut, snippet.Content, snippet.CreatedAt));
        Assert.Equal(42, root.Sections.Settings.HistoryLimit);
        Assert.Equal([1, 2, 3], Assert.Single(root.Sections.Images).Png);
    }

    [Fact]
    public void ImagesAreLeftOutUnlessAskedFor()
    {
        var root = RoundTrip(includeImages: false, new AppSettings());

        Assert.False(root.IncludeImages);
        Assert.Empty(root.Sections.Images);
    }

    [Fact]
    public void WrongPasswordForeignFileAndNewerVersionsAreRefused()
    {
        var newerSchema = Pack(Encoding.UTF8.GetBytes("{\"Schema\":2,\"Sections\":{}}"), Password);

        Assert.Equal(BackupError.VersionTropRecente,
            Assert.Throws<BackupException>(() => BackupService.ParseAndValidate(newerSchema, Password)).Error);
        Assert.Equal(BackupError.MauvaisMotDePasseOuCorrompu,
            Assert.Throws<BackupException>(() => BackupService.ParseAndValidate(newerSchema, "autre")).Error);
        Assert.Equal(BackupError.PasNotreFichier,
            Assert.Throws<BackupException>(() => BackupService.ParseAndValidate(new byte[100], Password)).Error);

        var newerFormat = (byte[])newerSchema.Clone();
        newerFormat[4] = 2;
        Assert.Equal(BackupError.VersionTropRecente,
            Assert.Throws<BackupException>(() => BackupService.ParseAndValidate(newerFormat, Password)).Error);
    }
}
