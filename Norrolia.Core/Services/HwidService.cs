/*
 * Builds a hardware fingerprint from four readings: the processor name, the SMBIOS system UUID,
 * the C: volume serial and the first qualifying network adapter address. Each reading is hashed
 * with SHA-256 into Base64. A failed reading falls back to a marker string that is hashed like any
 * other value, and its Real flag is set to false. CountMatches compares a stored fingerprint with
 * a fresh one component by component, and IsValid accepts three or more matches.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Norrolia.Core.Services;

// Hashed hardware identifiers.
public class HwidComponents
{
    public string Cpu { get; set; } = string.Empty;
    public string Smbios { get; set; } = string.Empty;
    public string Volume { get; set; } = string.Empty;
    public string Mac { get; set; } = string.Empty;

    public bool CpuReal { get; set; } = true;
    public bool SmbiosReal { get; set; } = true;
    public bool VolumeReal { get; set; } = true;
    public bool MacReal { get; set; } = true;

    /// <summary>
    /// True only when all four hashes are non-empty; the Real flags play no part.
    /// </summary>
    public bool IsPopulated => !string.IsNullOrEmpty(Cpu) && !string.IsNullOrEmpty(Smbios)
        && !string.IsNullOrEmpty(Volume) && !string.IsNullOrEmpty(Mac);
}

// Composite hardware fingerprint: 4 components, each SHA-256 hashed to Base64.
public static class HwidService
{
    /// <summary>
    /// With 3 of 4 required, replacing only the network adapter leaves 3 matches and passes, while
    /// also changing the system drive leaves 2 and fails.
    /// </summary>
    public const int MatchThreshold = 3;
    public const int TotalComponents = 4;

    public static HwidComponents Compute()
    {
        var rawCpu = ReadCpuId();
        var rawSmbios = ReadSmbiosUuid();
        var rawVolume = ReadVolumeSerial();
        var rawMac = ReadMac();

        return new HwidComponents
        {
            Cpu = HashComponent(rawCpu),
            Smbios = HashComponent(rawSmbios),
            Volume = HashComponent(rawVolume),
            Mac = HashComponent(rawMac),
            CpuReal = rawCpu != "ERROR",
            SmbiosReal = rawSmbios != "ERROR",
            VolumeReal = rawVolume != "ERROR",
            MacReal = rawMac != "MAC_FAIL"
        };
    }

    /// <summary>
    /// An empty stored component never counts, even when the current one is also empty, and a null
    /// argument gives 0.
    /// </summary>
    public static int CountMatches(HwidComponents? stored, HwidComponents? current)
    {
        if (stored == null || current == null)
            return 0;

        int matches = 0;
        if (!string.IsNullOrEmpty(stored.Cpu) && stored.Cpu == current.Cpu)
            matches++;
        if (!string.IsNullOrEmpty(stored.Smbios) && stored.Smbios == current.Smbios)
            matches++;
        if (!string.IsNullOrEmpty(stored.Volume) && stored.Volume == current.Volume)
            matches++;
        if (!string.IsNullOrEmpty(stored.Mac) && stored.Mac == current.Mac)
            matches++;

        return matches;
    }

    public static bool IsValid(HwidComponents? stored, HwidComponents? current)
        => CountMatches(stored, current) >= MatchThreshold;

    private static string ReadCpuId()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
            // Reads the name string of the first processor key; a missing key or value yields the
            // ERROR marker.
            var id = key?.GetValue("ProcessorNameString") as string;
            return id?.Trim() ?? "ERROR";
        }
        catch (Exception)
        {
            return "ERROR";
        }
    }

    private static string ReadSmbiosUuid()
    {
        try
        {
            // The first call, with a null buffer and size 0, returns the size needed, and the
            // second fills a buffer of that size; 0 from either call means failure.
            uint size = NativeMethods.GetSystemFirmwareTable(
                NativeMethods.RSMB, 0, null, 0);
            if (size == 0)
                return "ERROR";

            byte[] buffer = new byte[size];
            if (NativeMethods.GetSystemFirmwareTable(
                NativeMethods.RSMB, 0, buffer, size) == 0)
                return "ERROR";

            return ParseSmbiosUuid(buffer);
        }
        catch (Exception)
        {
            return "ERROR";
        }
    }

    private static string ParseSmbiosUuid(byte[] data)
    {
        try
        {
            if (data.Length < 8)
                return "ERROR";

            // The raw SMBIOS data begins with an 8-byte header before the first structure, so
            // parsing starts at offset 8.
            int offset = 8;
            while (offset < data.Length - 4)
            {
                var type = data[offset];
                var length = data[offset + 1];

                // A structure header is at least 4 bytes (type, length, handle), so a smaller
                // length marks malformed data and ends the scan.
                if (length < 4) break;

                // Type 1 is the System Information structure, whose 16-byte UUID sits at structure
                // offsets 8 to 23; the bound check keeps those bytes inside the buffer.
                if (type == 1 && length >= 25 && offset + 24 < data.Length)
                {
                    var uuidBytes = new byte[16];
                    Array.Copy(data, offset + 8, uuidBytes, 0, 16);

                    bool allZeros = true, allFs = true;
                    foreach (var b in uuidBytes)
                    {
                        if (b != 0x00) allZeros = false;
                        if (b != 0xFF) allFs = false;
                    }
                    // A UUID of all 0x00 or all 0xFF bytes is treated as unset and reported as
                    // ERROR.
                    if (allZeros || allFs)
                        return "ERROR";

                    return Convert.ToBase64String(uuidBytes);
                }

                // The formatted area is followed by a string set ended by two zero bytes; e.g. a
                // structure at 8 with length 27 scans from 35 to that pair and resumes just past
                // it.
                offset += length;
                while (offset < data.Length - 1)
                {
                    if (data[offset] == 0x00 && data[offset + 1] == 0x00)
                    {
                        offset += 2;
                        break;
                    }
                    offset++;
                }
            }

            return "ERROR";
        }
        catch
        {
            return "ERROR";
        }
    }

    private static string ReadVolumeSerial()
    {
        try
        {
            var result = NativeMethods.GetVolumeInformation(
                @"C:\", null, 0, out uint serial, out _, out _, null, 0);

            if (!result)
                return "ERROR";

            // Formats the serial as uppercase hex without padding, e.g. 0x1A2B becomes 1A2B.
            return serial.ToString("X");
        }
        catch (Exception)
        {
            return "ERROR";
        }
    }

    private static string ReadMac()
    {
        try
        {
            var macPrefixBlacklist = new[]
            {
                "00-50-56", "00-05-69", "00-0C-29", "00-1C-14", "00-03-FF",
                "00-15-5D", "02-42-AC", "00-0F-B7"
            };

            var adapters = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in adapters)
            {
                if (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                    adapter.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                    continue;

                var physicalAddress = adapter.GetPhysicalAddress();
                if (physicalAddress == null)
                    continue;

                var macBytes = physicalAddress.GetAddressBytes();
                if (macBytes == null || macBytes.Length < 6)
                    continue;

                // Addresses with the locally administered bit set in the first byte are skipped.
                if ((macBytes[0] & 0x02) != 0)
                    continue;

                // The first three bytes render as dash-separated uppercase hex, the same form as
                // the list entries; the first adapter that passes every filter, in enumeration
                // order, supplies the result.
                var macPrefix = BitConverter.ToString(macBytes, 0, 3).ToUpperInvariant();
                bool isVirtual = false;
                foreach (var prefix in macPrefixBlacklist)
                {
                    if (macPrefix == prefix)
                    {
                        isVirtual = true;
                        break;
                    }
                }

                if (isVirtual)
                    continue;

                return BitConverter.ToString(macBytes);
            }

            return "MAC_FAIL";
        }
        catch (Exception)
        {
            return "MAC_FAIL";
        }
    }

    private static string HashComponent(string raw)
    {
        if (string.IsNullOrEmpty(raw))
            return string.Empty;

        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(raw)));
    }

    private static class NativeMethods
    {
        public const uint RSMB = 0x52534D42;

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint GetSystemFirmwareTable(
            uint firmwareTableProviderSignature,
            uint firmwareTableId,
            [Out] byte[]? pFirmwareTableBuffer,
            uint bufferSize);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetVolumeInformation(
            string lpRootPathName,
            StringBuilder? lpVolumeNameBuffer,
            int nVolumeNameSize,
            out uint lpVolumeSerialNumber,
            out uint lpMaximumComponentLength,
            out uint lpFileSystemFlags,
            StringBuilder? lpFileSystemNameBuffer,
            int nFileSystemNameSize);
    }
}
