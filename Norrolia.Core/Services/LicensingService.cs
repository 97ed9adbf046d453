/*
 * Keeps the application's license state. It activates a key against a remote server, checks the
 * server's ECDSA-signed payload, binds the license to this machine's hardware IDs, and stores the
 * result in an AES-GCM encrypted file whose key is DPAPI-protected for the current Windows user.
 * The constructor loads and re-checks the stored file, dropping to Free when the signature,
 * payload or hardware match fails, and may start a background rebind. Activation, revalidation and
 * deactivation replace or edit the shared _data under _lock, then push the tier into settings and
 * raise TierChanged outside the lock. Revalidation rejections other than revoked, expired or
 * suspended go through the grace check rather than deactivating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Norrolia.Core.Models;

namespace Norrolia.Core.Services
{
   
    public class LicensingService
    {

        public const int   GracePeriodDays = 30; 
        /// <summary>
        /// Public thresholds; RevalidationIntervalDays is the day count that NeedsRevalidation
        /// compares elapsed time against.
        /// </summary>
        public const int   RevalidationIntervalDays = 7; 

        /// <summary>
        /// Holds the whole current license and is read and written under _lock. Activation and
        /// deactivation swap in a new instance, while revalidation and rebind edit fields in place.
        /// </summary>
        private LicenseData _data;
        private readonly SettingsService _settings;
        /// <summary>
        /// Guards _data. A C# lock is re-entrant on the same thread, so methods that already hold
        /// it can still call CurrentTier, IsActivated and Save without deadlocking.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Product IDs the server may put in the signed payload; MapProductIdToTier looks them up,
        /// and an ID in neither set is treated as Free.
        /// </summary>
        private static readonly HashSet<int> ProductIdsPro = new HashSet<int>
        {
            1775765, 1775790, 1775796
        };

        private static readonly HashSet<int> ProductIdsUltimate = new HashSet<int>
        {
            1776001, 1776004, 1776013
        };

        /// <summary>
        /// Four ASCII header bytes that Save writes first; Load rejects any file that doesn't start
        /// with them before trying to decrypt.
        /// </summary>
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("MCLP");
        /// <summary>
        /// Both files live in a folder under the user's local application data, so each Windows
        /// user has a separate license and key.
        /// </summary>
        private static readonly string LicenseDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Norrolia");
        private static readonly string LicenseFilePath = Path.Combine(LicenseDir, "license.dat");
        private static readonly string KeyFilePath     = Path.Combine(LicenseDir, "license.key");

        /// <summary>
        /// Used for the local file in both Save and TryDecrypt; property names are matched
        /// case-sensitively on reload, which holds because the same type writes them.
        /// </summary>
        private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
        };

        /// <summary>
        /// Server responses and signed payloads are read case-insensitively, so their field names
        /// need not match the C# property casing.
        /// </summary>
        private static readonly JsonSerializerOptions VolatileSerializerOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        };

        /// <summary>
        /// Accepts the server certificate only when the platform reported no policy errors, a
        /// certificate is present, the request targets the expected license host, and every chain
        /// status is NoError. Any exception during the check also rejects.
        /// </summary>
        private static readonly HttpClientHandler VolatileHttpHandler = new HttpClientHandler
        {

            ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
            {
                try
                {

                    if (errors != System.Net.Security.SslPolicyErrors.None) return false;
                    if (cert == null) return false;

                    // Host comparison ignores case; a null request or URI gives a null host and so
                    // rejects.
                    if (!string.Equals(request?.RequestUri?.Host, "license-server.example",
                        StringComparison.OrdinalIgnoreCase))
                        return false;

                    if (chain?.ChainStatus != null && chain.ChainStatus.Length > 0)
                    {
                        foreach (var status in chain.ChainStatus)
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                                return false;
                        }
                    }
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        };

        /// <summary>
        /// One shared client for every call. Relative paths such as activate resolve against the
        /// base address, and a request running past 10 seconds surfaces as TaskCanceledException,
        /// which ActivateLicenseAsync reports as a timeout.
        /// </summary>
        private static readonly HttpClient VolatileHttpClient = new HttpClient(VolatileHttpHandler)
        {
            BaseAddress = new Uri("https://license-server.example/"),
            Timeout = TimeSpan.FromSeconds(10),
        };

        public string CurrentTier
        {
            get { lock (_lock) { return _data.Tier; } }
        }

        public LicenseData CurrentLicense
        {
            get { lock (_lock) { return _data; } }
        }

        public bool IsActivated => !string.Equals(CurrentTier, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase);
        public bool IsFree      => string.Equals(CurrentTier, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Pro access includes Ultimate, so checks for Pro features pass on both paid tiers.
        /// </summary>
        public bool HasProAccess       => string.Equals(CurrentTier, LicenseTiers.Pro,      StringComparison.OrdinalIgnoreCase)
                                       || string.Equals(CurrentTier, LicenseTiers.Ultimate, StringComparison.OrdinalIgnoreCase);
        public bool HasUltimateAccess  => string.Equals(CurrentTier, LicenseTiers.Ultimate, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Raised after the lock is released. Activation, revalidation and rebind pass the current
        /// tier, while a grace downgrade and deactivation pass Free.
        /// </summary>
        public event EventHandler<string> TierChanged;

        /// <summary>
        /// Load runs before ApplyModulesToSettings, so the settings receive the tier left after the
        /// stored file's checks, which may already be downgraded to Free.
        /// </summary>
        public LicensingService(SettingsService settingsService)
        {
            _settings = settingsService;
            _data = new LicenseData();

            Load();
            ApplyModulesToSettings();
        }

        /// <summary>
        /// Every rejection, including network and parse errors, returns Fail with a user-facing
        /// message. Only a payload that is signed, has a known product ID and matches this hardware
        /// reaches Ok, and only then is the previous license replaced.
        /// </summary>
        public async Task<LicenseActivationResult> ActivateLicenseAsync(string licenseKey)
        {
            if (string.IsNullOrWhiteSpace(licenseKey))
                return LicenseActivationResult.Fail("License key cannot be empty.");

            // Example: " abcd-1234 " becomes "ABCD-1234"; this normalized form is both sent and
            // stored.
            string normalizedKey = licenseKey.Trim().ToUpperInvariant();

            try
            {
                var hwid = HwidService.Compute();
                // Only one hardware component is sent, chosen by SelectHwidToSend; null means no
                // component was flagged real.
                string hwidToSend = SelectHwidToSend(hwid);
                if (hwidToSend == null)
                    return LicenseActivationResult.Fail("Hardware ID could not be determined on this device.");

                var bodyJson = JsonSerializer.Serialize(new
                {
                    licenseKey = normalizedKey,
                    hwid       = hwidToSend,
                });

                var content = new StringContent(bodyJson, Encoding.UTF8, "application/json");
                var response = await VolatileHttpClient.PostAsync("activate", content);
                // The HTTP status code isn't checked; the outcome depends on the parsed body, and
                // a body that isn't JSON throws into the generic catch.
                string responseJson = await response.Content.ReadAsStringAsync();

                var resp = JsonSerializer.Deserialize<VolatileActivateResponse>(responseJson, VolatileSerializerOptions);
                if (resp == null)
                    return LicenseActivationResult.Fail("Invalid response from license server.");

                if (!resp.Valid)
                {

                    // A reason containing both "seats" and "exceed", such as "Seats exceeded",
                    // gets the device-limit message. Any other non-empty reason is shown after a
                    // prefix, and an empty one gets a generic message.
                    string reasonRaw = resp.Reason ?? string.Empty;
                    if (reasonRaw.Contains("seats", StringComparison.OrdinalIgnoreCase)
                        && reasonRaw.Contains("exceed", StringComparison.OrdinalIgnoreCase))
                    {
                        return LicenseActivationResult.Fail(
                            "This license has reached its 3-device limit. Manage your devices at licensing.example."); 
                    }
                    return LicenseActivationResult.Fail(string.IsNullOrEmpty(reasonRaw) ? "License not found or expired." : "License activation failed: " + reasonRaw); 
                }

                // The signature covers the exact payload string, so both are kept verbatim and
                // stored; Load verifies them again from the file.
                if (string.IsNullOrEmpty(resp.SignedPayload)
                    || string.IsNullOrEmpty(resp.Signature)
                    || !VerifyPayloadSignature(resp.SignedPayload, resp.Signature))
                {
                    return LicenseActivationResult.Fail("License response signature is invalid."); 
                }

                VolatilePayload payload = JsonSerializer.Deserialize<VolatilePayload>(resp.SignedPayload, VolatileSerializerOptions);

                if (payload == null)
                    return LicenseActivationResult.Fail("License payload is unreadable."); 

                // Zero or unlisted product IDs map to Free, which activation treats as a failure
                // rather than storing a Free license.
                string mappedTier = MapProductIdToTier(payload.ProductID);
                if (mappedTier == LicenseTiers.Free)
                    return LicenseActivationResult.Fail("License product ID is unknown."); 

                // The server's HWID must equal one of the four locally computed components, not
                // necessarily the one that was sent.
                if (payload.HWID != hwid.Cpu
                    && payload.HWID != hwid.Smbios
                    && payload.HWID != hwid.Volume
                    && payload.HWID != hwid.Mac)
                {
                    return LicenseActivationResult.Fail(
                        "This license is registered to a different machine."); 
                }

                // ExpiresAt is Unix time in milliseconds: for example 86400000 gives exactly one
                // day after the Unix epoch, in UTC. A missing value leaves the expiry null.
                DateTime? expiresAt = payload.ExpiresAt.HasValue
                    ? (DateTime?)DateTimeOffset.FromUnixTimeMilliseconds(payload.ExpiresAt.Value).UtcDateTime
                    : null;

                // Computed before taking the lock; a null result is stored as an empty string.
                string currentBinaryHash = IntegrityService.ComputeBinaryHash();

                lock (_lock)
                {
                    // The whole record is replaced, so fields from any earlier license don't carry
                    // over; CustomerEmail is set empty.
                    _data = new LicenseData
                    {
                        LicenseKey       = normalizedKey,
                        Tier             = mappedTier,
                        InstanceId       = payload.InstanceID ?? string.Empty,
                        CustomerEmail    = string.Empty, 
                        LastValidatedAt  = DateTime.UtcNow,
                        ExpiresAt        = expiresAt,

                        HwidCpu    = hwid.Cpu,
                        HwidSmbios = hwid.Smbios,
                        HwidVolume = hwid.Volume,
                        HwidMac    = hwid.Mac,

                        BinaryHash       = currentBinaryHash ?? string.Empty,

                        SignedPayload    = resp.SignedPayload,
                        PayloadSignature = resp.Signature,

                        HwidSent         = hwidToSend,
                    };
                    // Saving inside the lock keeps the file in step with _data; settings and the
                    // event follow outside the lock.
                    Save();
                }

                ApplyModulesToSettings();
                TierChanged?.Invoke(this, CurrentTier);
                return LicenseActivationResult.Ok(mappedTier);
            }
            catch (HttpRequestException httpEx)
            {

                // TLS failures are told apart from other network errors by an
                // AuthenticationException inner exception, or by SSL, TLS or certificate in the
                // message. A certificate rejected by the callback above also ends here.
                if (httpEx.InnerException is System.Security.Authentication.AuthenticationException
                    || httpEx.Message.Contains("SSL", StringComparison.OrdinalIgnoreCase)
                    || httpEx.Message.Contains("TLS", StringComparison.OrdinalIgnoreCase)
                    || httpEx.Message.Contains("certificate", StringComparison.OrdinalIgnoreCase))
                {
                    return LicenseActivationResult.Fail(
                        "Secure connection failed: the local environment could not verify the server identity (SSL/TLS inspection)."); 
                }
                return LicenseActivationResult.Fail("Could not reach license server (network error)."); 
            }
            catch (TaskCanceledException)
            {
                return LicenseActivationResult.Fail("License server did not respond in time."); 
            }
            catch (Exception ex)
            {
                return LicenseActivationResult.Fail("Unexpected error while contacting license server: " + ex.Message); 
            }
        }

        /// <summary>
        /// Returns true while the license should stay usable. A Free state returns true at once,
        /// and a signed response refreshes tier and expiry. Other failures return true unless
        /// ApplyGracePeriodIfNeeded downgrades, while revoked, expired or suspended reasons
        /// deactivate and return false.
        /// </summary>
        public async Task<bool> RevalidateLicenseAsync()
        {
            if (!IsActivated) return true;

            VerifyIntegrity();

            // The tier is read again after the integrity step; if it now reads Free, the call
            // returns false without contacting the server.
            if (IsFree) return false;

            string licenseKey, instanceId, hwidSent;
            // Copies the fields under the lock so the request uses one consistent snapshot even if
            // _data changes while the call awaits.
            lock (_lock)
            {
                licenseKey = _data.LicenseKey;
                instanceId = _data.InstanceId;
                hwidSent   = _data.HwidSent;
            }

            if (string.IsNullOrEmpty(licenseKey)) return false;

            try
            {
                // Revalidation sends the stored HwidSent rather than recomputing it, plus the
                // instance ID, to the same activate endpoint.
                var bodyJson = JsonSerializer.Serialize(new
                {
                    licenseKey = licenseKey,
                    hwid       = hwidSent,
                    instanceId = instanceId,
                });

                var content  = new StringContent(bodyJson, Encoding.UTF8, "application/json");
                var response = await VolatileHttpClient.PostAsync("activate", content);
                string raw   = await response.Content.ReadAsStringAsync();

                var resp = JsonSerializer.Deserialize<VolatileActivateResponse>(raw, VolatileSerializerOptions);
                if (resp == null) return !ApplyGracePeriodIfNeeded();

                if (!resp.Valid)
                {
                    string reason = resp.Reason ?? string.Empty;

                    // Only these three words in the reason end the license outright; any other
                    // rejection goes through the grace check.
                    bool statusKills =
                           reason.Contains("revoked",   StringComparison.OrdinalIgnoreCase)
                        || reason.Contains("expired",   StringComparison.OrdinalIgnoreCase)
                        || reason.Contains("suspended", StringComparison.OrdinalIgnoreCase);

                    if (statusKills)
                    {
                        DeactivateLicense();
                        return false;
                    }

                    // ApplyGracePeriodIfNeeded returns true when it downgraded, so negating it
                    // gives false only when the license was actually dropped to Free.
                    return !ApplyGracePeriodIfNeeded();
                }

                if (string.IsNullOrEmpty(resp.SignedPayload)
                    || string.IsNullOrEmpty(resp.Signature)
                    || !VerifyPayloadSignature(resp.SignedPayload, resp.Signature))
                {
                    return !ApplyGracePeriodIfNeeded();
                }

                VolatilePayload payload;
                try { payload = JsonSerializer.Deserialize<VolatilePayload>(resp.SignedPayload, VolatileSerializerOptions); }
                catch { return !ApplyGracePeriodIfNeeded(); }

                if (payload == null) return !ApplyGracePeriodIfNeeded();

                // Unlike activation, an unknown product ID is not rejected here; it maps to Free
                // and that tier is stored.
                string mappedTier = MapProductIdToTier(payload.ProductID);

                DateTime? expiresAt = payload.ExpiresAt.HasValue
                    ? (DateTime?)DateTimeOffset.FromUnixTimeMilliseconds(payload.ExpiresAt.Value).UtcDateTime
                    : null;

                lock (_lock)
                {

                    // Edits the existing record in place, keeping key, instance, hardware IDs and
                    // binary hash, and replaces only the fields taken from the server.
                    _data.Tier             = mappedTier;
                    _data.ExpiresAt        = expiresAt;
                    _data.LastValidatedAt  = DateTime.UtcNow;
                    _data.SignedPayload    = resp.SignedPayload;
                    _data.PayloadSignature = resp.Signature;
                    Save();
                }

                ApplyModulesToSettings();
                TierChanged?.Invoke(this, CurrentTier);
                return true;
            }
            catch (Exception)
            {
                // Network errors, timeouts and JSON failures all land here and are handled like a
                // soft rejection.
                return !ApplyGracePeriodIfNeeded();
            }
        }

        /// <summary>
        /// Notifies the server only when both key and instance ID are known. Any failure there is
        /// ignored, and local deactivation always follows.
        /// </summary>
        public async Task DeactivateLicenseAsync()
        {
            string licenseKey, instanceId;
            lock (_lock)
            {
                licenseKey = _data.LicenseKey;
                instanceId = _data.InstanceId;
            }

            if (!string.IsNullOrEmpty(licenseKey) && !string.IsNullOrEmpty(instanceId))
            {
                try
                {
                    // The deactivate call sends form fields named license_key and instance_id
                    // rather than the JSON body used for activate.
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("license_key", licenseKey),
                        new KeyValuePair<string, string>("instance_id", instanceId),
                    });
                    await VolatileHttpClient.PostAsync("deactivate", content);
                }
                catch (Exception)
                {
                }
            }

            DeactivateLicense();
        }

        /// <summary>
        /// Example: a license last validated 6.5 days ago gives false, and one validated 7 or more
        /// days ago gives true. An activated license never validated returns true, and Free returns
        /// false.
        /// </summary>
        public bool NeedsRevalidation()
        {
            lock (_lock)
            {

                // Calling IsActivated while holding _lock works because the lock is re-entrant.
                if (!IsActivated) return false;
                if (!_data.LastValidatedAt.HasValue) return true;
                return (DateTime.UtcNow - _data.LastValidatedAt.Value).TotalDays >= RevalidationIntervalDays;
            }
        }

        /// <summary>
        /// Stamps the current UTC time as the last validation; a null expiresAt keeps the stored
        /// expiry rather than clearing it.
        /// </summary>
        public void UpdateLastValidated(DateTime? expiresAt = null)
        {
            lock (_lock)
            {
                _data.LastValidatedAt = DateTime.UtcNow;
                if (expiresAt.HasValue)
                    _data.ExpiresAt = expiresAt;
                Save();
            }
        }

        /// <summary>
        /// Returns true only when it changed the tier to Free. It returns false without changes for
        /// a Free license or while _data reports it is in its grace period.
        /// </summary>
        public bool ApplyGracePeriodIfNeeded()
        {
            lock (_lock)
            {
                if (!IsActivated) return false;
                if (_data.IsInGracePeriod) return false; 

                // Only the tier is changed; key, instance ID and payload stay in the saved file.
                _data.Tier = LicenseTiers.Free;
                Save();
            }

            ApplyModulesToSettings();
            TierChanged?.Invoke(this, LicenseTiers.Free);
            return true;
        }

        /// <summary>
        /// Replaces _data with a fresh record and saves it. TierChanged fires with Free only if the
        /// previous tier was something else, so repeating the call raises no further events.
        /// </summary>
        public void DeactivateLicense()
        {
            string previousTier;
            lock (_lock)
            {
                previousTier = _data.Tier;
                _data = new LicenseData();
                Save();
            }

            ApplyModulesToSettings();

            if (!string.Equals(previousTier, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase))
                TierChanged?.Invoke(this, LicenseTiers.Free);
        }

        public string GetLicenseFilePath() => LicenseFilePath;

        /// <summary>
        /// Prefers SMBIOS, then CPU, then volume, then MAC, taking the first component flagged
        /// real: with only Volume and Mac real it returns Volume. Null input or no real component
        /// returns null.
        /// </summary>
        public static string SelectHwidToSend(HwidComponents hwid)
        {
            if (hwid == null) return null;
            if (hwid.SmbiosReal) return hwid.Smbios;
            if (hwid.CpuReal)    return hwid.Cpu;
            if (hwid.VolumeReal) return hwid.Volume;
            if (hwid.MacReal)    return hwid.Mac;
            return null;
        }

        /// <summary>
        /// A missing, empty, wrongly headed or undecryptable file, or any exception, leaves a fresh
        /// LicenseData. After a successful decrypt, three checks run in order: hardware binding,
        /// binary integrity, then payload signature and HWID. Any of them may lower the tier to
        /// Free.
        /// </summary>
        private void Load()
        {
            lock (_lock)
            {
                try
                {
                    if (!File.Exists(LicenseFilePath))
                    {

                        _data = new LicenseData();
                        return;
                    }

                    byte[] raw = File.ReadAllBytes(LicenseFilePath);
                    if (raw.Length == 0)
                    {
                        _data = new LicenseData();
                        return;
                    }

                    if (!HasMagicHeader(raw))
                    {

                        _data = new LicenseData();
                        return;
                    }

                    var loaded = TryDecrypt(raw);
                    if (loaded == null)
                    {
                        _data = new LicenseData();
                        return;
                    }

                    _data = loaded;

                    // Runs under Load's lock; a rebind it starts on another thread waits for this
                    // lock before touching _data.
                    VerifyHardwareBinding();
                    VerifyIntegrity();
                    VerifyPayloadOnly();
                }
                catch (Exception)
                {

                    _data = new LicenseData();
                }
            }
        }

        /// <summary>
        /// Free licenses skip the check; a paid license with no stored hardware IDs drops to Free.
        /// </summary>
        private void VerifyHardwareBinding()
        {
            if (string.Equals(_data.Tier, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase))
                return; 

            var computed = HwidService.Compute();

            if (!_data.HasHwid)
            {

                _data.Tier = LicenseTiers.Free;
                return;
            }

            // Fewer than three matching stored components, such as two, start a background rebind;
            // three or more leave the binding as is.
            int matches = HwidService.CountMatches(_data.StoredHwid, computed);
            if (matches < 3)
            {
                // Started without awaiting, so Load and the constructor don't wait on the network;
                // the task's result is discarded.
                _ = Task.Run(() => RebindHardwareAsync(computed));
            }
        }

        /// <summary>
        /// After a successful revalidation of a still-paid license, stores the newly computed
        /// components as the reference so the next start matches; otherwise applies the grace
        /// check. Settings and TierChanged are updated in both cases.
        /// </summary>
        private async Task RebindHardwareAsync(HwidComponents computed)
        {
            if (await RevalidateLicenseAsync())
            {
                lock (_lock)
                {
                    if (!string.Equals(_data.Tier, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase))
                    {
                        _data.HwidCpu    = computed.Cpu;
                        _data.HwidSmbios = computed.Smbios;
                        _data.HwidVolume = computed.Volume;
                        _data.HwidMac    = computed.Mac;
                        Save();
                    }
                }
            }
            else
            {
                ApplyGracePeriodIfNeeded();
            }

            ApplyModulesToSettings();
            TierChanged?.Invoke(this, CurrentTier);
        }

        /// <summary>
        /// Applies to paid licenses only. With no reference hash yet, it records and saves the
        /// current binary hash, skipping when none can be computed; otherwise it hands the stored
        /// hash to IntegrityService.
        /// </summary>
        private void VerifyIntegrity()
        {
            if (string.Equals(_data.Tier, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase))
                return;

            if (!IntegrityService.HasReferenceHash(_data.BinaryHash))
            {
                string currentHash = IntegrityService.ComputeBinaryHash();
                if (string.IsNullOrEmpty(currentHash)) return; 
                _data.BinaryHash = currentHash;
                Save();
                return;
            }

            IntegrityService.VerifyIntegrity(_data.BinaryHash);
        }

        /// <summary>
        /// Re-checks the stored server payload. A missing payload, a missing or bad signature,
        /// unreadable JSON, an empty HWID, or an HWID equal to none of the four current components
        /// each set the tier to Free.
        /// </summary>
        private void VerifyPayloadOnly()
        {

            if (string.IsNullOrEmpty(_data.SignedPayload))
            {
                _data.Tier = LicenseTiers.Free;
                return;
            }

            if (string.Equals(_data.Tier, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase))
                return;

            if (string.IsNullOrEmpty(_data.PayloadSignature)
                || !VerifyPayloadSignature(_data.SignedPayload, _data.PayloadSignature))
            {
                _data.Tier = LicenseTiers.Free;
                return;
            }

            VolatilePayload payload;
            try { payload = JsonSerializer.Deserialize<VolatilePayload>(_data.SignedPayload, VolatileSerializerOptions); }
            catch { payload = null; }

            if (payload == null || string.IsNullOrEmpty(payload.HWID))
            {
                _data.Tier = LicenseTiers.Free;
                return;
            }

            var computed = HwidService.Compute();
            if (payload.HWID != computed.Cpu
                && payload.HWID != computed.Smbios
                && payload.HWID != computed.Volume
                && payload.HWID != computed.Mac)
            {
                _data.Tier = LicenseTiers.Free;
                return;
            }
        }

        /// <summary>
        /// Serializes _data, encrypts it with AES-GCM under the stored key and writes the file in
        /// one call. Layout: 4-byte header, version byte 0x01, 12-byte nonce, ciphertext as long as
        /// the JSON bytes, 16-byte tag. Any exception is swallowed.
        /// </summary>
        private void Save()
        {

            try
            {
                if (!Directory.Exists(LicenseDir))
                    Directory.CreateDirectory(LicenseDir);

                string json = JsonSerializer.Serialize(_data, SerializerOptions);
                byte[] plain = Encoding.UTF8.GetBytes(json);

                byte[] key = LoadOrCreateKey();

                // A new random nonce on every save, because AES-GCM must not reuse a nonce with
                // the same key.
                byte[] nonce = new byte[12];
                byte[] cipher = new byte[plain.Length];
                byte[] tag    = new byte[16];
                RandomNumberGenerator.Fill(nonce);

                try
                {
                    using (var aes = new AesGcm(key, tagSizeInBytes: 16))
                    {
                        aes.Encrypt(nonce, plain, cipher, tag, associatedData: null);
                    }
                }
                finally
                {
                    // The key copy is wiped after use, whether or not encryption succeeded.
                    CryptographicOperations.ZeroMemory(key);
                }

                using (var ms = new MemoryStream())
                {
                    ms.Write(Magic, 0, Magic.Length);
                    ms.WriteByte(0x01); 
                    ms.Write(nonce,  0, nonce.Length);
                    ms.Write(cipher, 0, cipher.Length);
                    ms.Write(tag,    0, tag.Length);
                    File.WriteAllBytes(LicenseFilePath, ms.ToArray());
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Compares the first four bytes against Magic; shorter arrays fail.
        /// </summary>
        private static bool HasMagicHeader(byte[] data)
        {
            if (data.Length < Magic.Length) return false;
            for (int i = 0; i < Magic.Length; i++)
                if (data[i] != Magic[i]) return false;
            return true;
        }

        /// <summary>
        /// Parses the layout Save writes and returns null for anything that doesn't fit. Example: a
        /// 133-byte file gives 133 - 4 - 1 - 12 - 16 = 100 bytes of ciphertext. AES-GCM throws
        /// CryptographicException when the tag doesn't match, so altered bytes or a different key
        /// also give null.
        /// </summary>
        private LicenseData TryDecrypt(byte[] malf)
        {
            try
            {
                // 33 bytes covers header, version, nonce and tag with no ciphertext; the cipherLen
                // check below also rejects an empty ciphertext, so at least 34 bytes are needed.
                if (malf.Length < Magic.Length + 1 + 12 + 16) return null;

                int offset = Magic.Length;
                byte version = malf[offset];
                offset++;
                if (version != 0x01) return null;

                byte[] nonce = new byte[12];
                Array.Copy(malf, offset, nonce, 0, 12);
                offset += 12;

                int cipherLen = malf.Length - offset - 16;
                if (cipherLen <= 0) return null;
                byte[] cipher = new byte[cipherLen];
                Array.Copy(malf, offset, cipher, 0, cipherLen);
                offset += cipherLen;

                byte[] tag = new byte[16];
                Array.Copy(malf, offset, tag, 0, 16);

                byte[] key = LoadKeyFile();
                if (key == null) return null;

                byte[] plain = new byte[cipherLen];
                try
                {
                    using (var aes = new AesGcm(key, tagSizeInBytes: 16))
                    {
                        aes.Decrypt(nonce, cipher, tag, plain, associatedData: null);
                    }
                }
                finally
                {
                    CryptographicOperations.ZeroMemory(key);
                }

                string json = Encoding.UTF8.GetString(plain);
                return JsonSerializer.Deserialize<LicenseData>(json, SerializerOptions);
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unprotects the key file with DPAPI for the current Windows user. Only a 32-byte result,
        /// an AES-256 key, is accepted, and any failure returns null.
        /// </summary>
        private byte[] LoadKeyFile()
        {
            if (!File.Exists(KeyFilePath)) return null;
            try
            {
                byte[] raw = File.ReadAllBytes(KeyFilePath);
                byte[] key = ProtectedData.Unprotect(raw, null, DataProtectionScope.CurrentUser);
                return key.Length == 32 ? key : null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reuses the stored key when it loads; otherwise it generates 32 random bytes and writes
        /// them DPAPI-protected before returning them to Save.
        /// </summary>
        private byte[] LoadOrCreateKey()
        {
            byte[] existing = LoadKeyFile();
            if (existing != null) return existing;

            byte[] fresh = new byte[32];
            RandomNumberGenerator.Fill(fresh);

            try
            {
                if (!Directory.Exists(LicenseDir))
                    Directory.CreateDirectory(LicenseDir);
                byte[] protectedKey = ProtectedData.Protect(fresh, null, DataProtectionScope.CurrentUser);
                File.WriteAllBytes(KeyFilePath, protectedKey);
            }
            catch (Exception)
            {

            }

            return fresh; 
        }

        /// <summary>
        /// Verifies an ECDSA signature with SHA-256 over the UTF-8 bytes of the payload string. The
        /// signature must be in the fixed-length r||s form of IEEE P1363, not DER. Bad base64, a
        /// bad key or any other exception returns false.
        /// </summary>
        private bool VerifyPayloadSignature(string payloadJson, string signatureBase64)
        {
            try
            {
                byte[] pub = Convert.FromBase64String("VOLATILE_PUBLIC_KEY_BASE64");
                byte[] sig = Convert.FromBase64String(signatureBase64);
                byte[] data = Encoding.UTF8.GetBytes(payloadJson);

                using (var ecdsa = ECDsa.Create())
                {
                    ecdsa.ImportSubjectPublicKeyInfo(pub, out _);

                    return ecdsa.VerifyData(data, sig, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Zero and unlisted IDs give Free; the Pro set is checked before Ultimate.
        /// </summary>
        private static string MapProductIdToTier(int productId)
        {
            if (productId == 0)             return LicenseTiers.Free;
            if (ProductIdsPro.Contains(productId))      return LicenseTiers.Pro;
            if (ProductIdsUltimate.Contains(productId)) return LicenseTiers.Ultimate;

            return LicenseTiers.Free;
        }

        /// <summary>
        /// Case-insensitive match to Pro or Ultimate; anything else, including null, gives Free.
        /// </summary>
        private static string MapVolatileTier(string rawTier)
        {
            if (string.Equals(rawTier, LicenseTiers.Pro, StringComparison.OrdinalIgnoreCase))      return LicenseTiers.Pro;
            if (string.Equals(rawTier, LicenseTiers.Ultimate, StringComparison.OrdinalIgnoreCase)) return LicenseTiers.Ultimate;
            return LicenseTiers.Free;
        }

        private static bool IsKnownTier(string t)
        {
            return string.Equals(t, LicenseTiers.Free, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t, LicenseTiers.Pro, StringComparison.OrdinalIgnoreCase)
                || string.Equals(t, LicenseTiers.Ultimate, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture, and ToUniversalTime treats values without an
        /// offset as local time. Empty or unparsable input gives null.
        /// </summary>
        private static DateTime? ParseIso8601OrNull(string iso)
        {
            if (string.IsNullOrEmpty(iso)) return null;
            if (DateTime.TryParse(iso, out var dt))
                return dt.ToUniversalTime();
            return null;
        }

        /// <summary>
        /// Hands the settings service a callback that copies CurrentTier into
        /// AppSettings.LicenseTier. This class calls it outside _lock, and CurrentTier takes the
        /// lock itself.
        /// </summary>
        private void ApplyModulesToSettings()
        {
            _settings.Update(ApplyTierToSettings);
        }

        /// <summary>
        /// Lowercases the input and compares it exactly against the tier constants; unmatched
        /// values give Free, and a null tier throws.
        /// </summary>
        private static string MapTierToTenant(string tier)
        {
            string t = tier.ToLowerInvariant();
            switch (t)
            {
                case LicenseTiers.Free: return LicenseTiers.Free;
                case LicenseTiers.Pro: return LicenseTiers.Pro;
                case LicenseTiers.Ultimate: return LicenseTiers.Ultimate;
                default:        return LicenseTiers.Free;
            }
        }

        private void ApplyTierToSettings(AppSettings settings)
        {
            settings.LicenseTier = CurrentTier;
        }
    }
}
