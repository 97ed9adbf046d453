using System;
using System.IO;

namespace Norrolia.Core;

/// <summary>
/// Résout les chemins de l'app selon le mode portable ou installé.
/// - Mode portable : fichier marqueur à côté de l'exe ou dans le dossier "Donnees" ; données dans "Donnees" à côté de l'exe
/// - Mode installé : LocalApplicationData standard
/// </summary>
public static class AppPaths
{
    /// <summary>
    /// True si Norrolia tourne en mode portable (fichier marqueur trouvé).
    /// </summary>
    public static bool IsPortable { get; } = false;

    /// <summary>
    /// Dossier de base où sont stockées les données de l'app.
    /// </summary>
    public static string BaseFolder { get; }

    /// <summary>
    /// Runs once, on first use of AppPaths. Any exception falls back to LocalAppData, so BaseFolder
    /// always gets a value.
    /// </summary>
    static AppPaths()
    {
        // Chemin standard : LocalAppData\Norrolia
        string standard = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Norrolia");

        try
        {
            string appDir = AppContext.BaseDirectory;

            // Mode portable : un fichier marqueur à côté de l'exe ou dans le dossier "Donnees".
            string portableMarker = Path.Combine(appDir, "portable.marker");
            string portableDataDir = Path.Combine(appDir, "Donnees");
            string dataMarker = Path.Combine(portableDataDir, ".portable");

            // The non-short-circuit | checks both markers. Either one alone turns on portable
            // mode.
            bool portableMarkerFound = File.Exists(portableMarker) | File.Exists(dataMarker);

            if (portableMarkerFound)
            {
                // Portable data always goes in "Donnees", even when the marker sits beside the
                // exe.
                BaseFolder = portableDataDir;
                IsPortable = true;
            }
            else
            {
                BaseFolder = standard;
                IsPortable = false;
            }

            // This does nothing if the folder exists. If it throws, for example in a read-only exe
            // folder, the catch switches to LocalAppData.
            Directory.CreateDirectory(BaseFolder);
        }
        catch
        {
            BaseFolder = standard;
            IsPortable = false;
            // A failure here is swallowed, so BaseFolder may name a folder that does not exist.
            try { Directory.CreateDirectory(BaseFolder); } catch { }
        }
    }
}
