using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Norrolia.Core.Services;

// Binary + HWID integrity hash for license binding.
public static class IntegrityService
{
    /// <summary>
    /// Computes the SHA256 hash of the current process binary combined with the current HWID.
    /// Returns null if the executable cannot be located or read.
    /// </summary>
    public static string? ComputeBinaryHash()
    {
        try
        {
            var exePath = GetExecutablePath();
            if (exePath == null || !File.Exists(exePath))
                return null;

            // The whole executable is read into memory, so any change to the file changes the
            // hash.
            var exeBytes = File.ReadAllBytes(exePath);
            // Only the Cpu component is mixed in, so the result depends on both the binary and
            // that reading.
            string currentUnhashedCpu = HwidService.Compute().Cpu ?? "unknown";
            var hwidBytes = Encoding.UTF8.GetBytes(currentUnhashedCpu);

            // Concatenate: [binary bytes] + [hwid bytes]
            var combined = new byte[exeBytes.Length + hwidBytes.Length];
            Buffer.BlockCopy(exeBytes, 0, combined, 0, exeBytes.Length);
            Buffer.BlockCopy(hwidBytes, 0, combined, exeBytes.Length, hwidBytes.Length);

            return Convert.ToBase64String(SHA256.HashData(combined));
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Verifies the integrity of the current binary against a stored reference hash.
    /// Returns true if they match (or if reference is null/empty for backward compat).
    /// </summary>
    public static bool VerifyIntegrity(string? storedHash)
    {
        if (string.IsNullOrEmpty(storedHash))
            return true; // Backward compat: no reference means we can't verify

        // A null result also covers any exception during hashing, which this method lets through.
        var currentHash = ComputeBinaryHash();
        if (string.IsNullOrEmpty(currentHash))
            return true; // Can't compute means we can't verify, allow through

        // Ordinal comparison, since Base64 is case-sensitive.
        return string.Equals(storedHash, currentHash, StringComparison.Ordinal);
    }

    /// <summary>
    /// Returns true if a non-empty reference hash has been stored.
    /// Used to distinguish new installs (no hash yet) from integrity-checked installs.
    /// </summary>
    public static bool HasReferenceHash(string? storedHash)
        => !string.IsNullOrEmpty(storedHash);

    private static string? GetExecutablePath()
    {
        try
        {
            // Use Assembly.Location as primary method
            var entryAssembly = Assembly.GetEntryAssembly();
            // Location is empty for single-file published apps, which is why the directory
            // fallback exists.
            if (entryAssembly != null)
            {
                var location = entryAssembly.Location;
                if (!string.IsNullOrEmpty(location) && File.Exists(location))
                    return location;
            }

            // Fallback: search base directory for Norrolia executables
            var baseDir = AppContext.BaseDirectory;
            if (Directory.Exists(baseDir))
            {
                // Candidates are checked in this order, and the first existing file wins.
                var candidate = Path.Combine(baseDir, "Norrolia.exe");
                if (File.Exists(candidate))
                    return candidate;

                candidate = Path.Combine(baseDir, "Norrolia.Lite.exe");
                if (File.Exists(candidate))
                    return candidate;
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
