/*
 * Keeps one in-memory AppSettings that is loaded from settings.json under AppPaths.BaseFolder and
 * written back after every change. Access to the current object goes through a static lock shared
 * by all instances. Update and ResetToDefaults raise SettingsChanged only after that lock is
 * released. Load and Save swallow their failures, so a bad or unwritable file leaves the app on
 * defaults or unsaved values instead of throwing.
 */
using System.Text.Json;
using Norrolia.Core.Models;

namespace Norrolia.Core.Services;

public class SettingsService
{
    private static readonly string BaseFolder = AppPaths.BaseFolder;
    private static readonly string SettingsFilePath = Path.Combine(BaseFolder, "settings.json");
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };
    /// <summary>
    /// Static, so separate instances also wait on each other.
    /// </summary>
    private static readonly object _syncLock = new();

    private AppSettings _current;
    private EventHandler? _settingsChanged;

    public SettingsService()
    {
        _current = new AppSettings();
        Load();
    }

    public AppSettings Current
    {
        get
        {
            lock (_syncLock)
            {
                return _current;
            }
        }
    }

    /// <summary>
    /// Subscribers are added and removed with a compare-exchange loop. If another thread swapped
    /// the delegate between the read and the exchange, the loop retries with the newer value, so no
    /// subscription is lost and no lock is taken.
    /// </summary>
    public event EventHandler? SettingsChanged
    {
        add
        {
            EventHandler? current = _settingsChanged;
            EventHandler? comparand;
            do
            {
                comparand = current;
                EventHandler? updated = (EventHandler?)Delegate.Combine(comparand, value);
                current = Interlocked.CompareExchange(ref _settingsChanged, updated, comparand);
            } while (current != comparand);
        }
        remove
        {
            EventHandler? current = _settingsChanged;
            EventHandler? comparand;
            do
            {
                comparand = current;
                EventHandler? updated = (EventHandler?)Delegate.Remove(comparand, value);
                current = Interlocked.CompareExchange(ref _settingsChanged, updated, comparand);
            } while (current != comparand);
        }
    }

    public void Update(Action<AppSettings> modify)
    {
        lock (_syncLock)
        {
            modify(_current);
            Save();
        }

        // Raised after leaving the lock, so handlers do not block other threads waiting on it. It
        // fires even when Save failed.
        _settingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Load()
    {
        lock (_syncLock)
        {
            try
            {
                // A missing file is replaced by defaults written to disk. An unreadable or invalid
                // file falls back to defaults and is not overwritten.
                if (File.Exists(SettingsFilePath))
                {
                    var json = File.ReadAllText(SettingsFilePath);
                    var loaded = JsonSerializer.Deserialize<AppSettings>(json, JsonOptions);
                    // A file holding only the JSON literal null deserializes to null, which is why
                    // the fallback is needed.
                    _current = loaded ?? new AppSettings();
                }
                else
                {
                    _current = new AppSettings();
                    Save();
                }
            }
            catch (Exception)
            {
                _current = new AppSettings();
            }
        }
    }

    public void ResetToDefaults()
    {
        lock (_syncLock)
        {
            _current = new AppSettings();
            Save();
        }

        _settingsChanged?.Invoke(this, EventArgs.Empty);
    }

    public string GetSettingsFilePath() => SettingsFilePath;

    /// <summary>
    /// Callers already hold _syncLock. The JSON is written to a .tmp file that then replaces
    /// settings.json, so a failed write does not truncate the existing file. An IOException on the
    /// first or second attempt waits 50 ms and retries. The third failure, like any other error, is
    /// dropped silently.
    /// </summary>
    private void Save()
    {
        try
        {
            if (!Directory.Exists(BaseFolder))
            {
                Directory.CreateDirectory(BaseFolder);
            }

            var json = JsonSerializer.Serialize(_current, JsonOptions);
            var tempPath = SettingsFilePath + ".tmp";

            // Retry write to handle concurrent IO
            for (var attempt = 1; attempt <= 3; attempt++)
            {
                try
                {
                    File.WriteAllText(tempPath, json);
                    File.Move(tempPath, SettingsFilePath, true);
                    break;
                }
                catch (IOException) when (attempt < 3)
                {
                    Thread.Sleep(50);
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
