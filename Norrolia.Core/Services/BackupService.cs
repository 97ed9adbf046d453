/*
 * Converts clipboard history, snippets, settings and optional images into a password-protected
 * export and back. BuildBackupBytes maps the app models into BackupRoot, whose BackupSections
 * holds the lists and a BackupSettingsDto, serializes that tree to UTF-8 JSON and hands it to
 * BackupCryptoService.Pack; WriteBackupFile then stores the bytes. Import runs the other way:
 * ParseAndValidate unpacks, deserializes and checks the tree, and ToClipItems and ToSnippetItems
 * turn its lists back into ClipItem and SnippetItem objects, with ParseTimestamp restoring times.
 * The only shared state is the static SerializerOptions, which both directions use so the key
 * names match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Norrolia.Core.Models;

namespace Norrolia.Core.Services
{
	/// <summary>
	/// One exported image. System.Text.Json writes the byte[] properties as Base64 strings.
	/// </summary>
	public sealed class BackupImage
	{
		private byte[] png;

        private byte[] thumbnail;

		/// <summary>
		/// Copied through as given; nothing in this file checks Width or Height against the image
		/// bytes.
		/// </summary>
		private int width;

		private int height;

        /// <summary>
        /// Starts as an empty string, so an image built without a hash serializes as "" rather than
        /// null.
        /// </summary>
        private string hash = string.Empty;

        /// <summary>
        /// Kept as a string. ParseTimestamp is applied only to clips and snippets, so this value is
        /// never converted back to a DateTime here.
        /// </summary>
        private string timestampUtc = string.Empty;

        private bool isPinned;

        [JsonPropertyName("Png")]
		public byte[] Png
        {
            get
            {
                return png;
            }
            set
            {
                png = value;
            }
        }

        [JsonPropertyName("Thumbnail")]
		public byte[] Thumbnail
        {
            get
            {
                return thumbnail;
            }
            set
            {
                thumbnail = value;
            }
        }

        [JsonPropertyName("Width")]
		public int Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        [JsonPropertyName("Height")]
		public int Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        [JsonPropertyName("Hash")]
		public string Hash
        {
            get
            {
                return hash;
            }
            set
            {
                hash = value;
            }
        }

        [JsonPropertyName("TimestampUtc")]
		public string TimestampUtc
        {
            get
            {
                return timestampUtc;
            }
            set
            {
                timestampUtc = value;
            }
        }

        [JsonPropertyName("IsPinned")]
		public bool IsPinned
        {
            get
            {
                return isPinned;
            }
            set
            {
                isPinned = value;
            }
        }
	}

	/// <summary>
	/// Top-level JSON document inside the encrypted payload. Schema defaults to 1, so JSON without
	/// a Schema field is read as schema 1.
	/// </summary>
	public sealed class BackupRoot
	{
        /// <summary>
        /// BuildBackupBytes sets this from its argument even when no image list is passed, so a
        /// file can say true while its Images list is empty.
        /// </summary>
        private bool includeImages;

		private int schema = 1;

		/// <summary>
		/// Written as a UTC round-trip string at export time. Nothing in this file reads it back.
		/// </summary>
		private string createdUtc = string.Empty;

        /// <summary>
        /// BuildBackupBytes writes a fixed string here, not a version number. ParseAndValidate
        /// checks only Schema, never this field.
        /// </summary>
        private string appVersion = string.Empty;

		/// <summary>
		/// The default instance only covers objects built in code. A file containing "Sections":
		/// null replaces it, which ParseAndValidate rejects.
		/// </summary>
		private BackupSections sections = new BackupSections();

		[JsonPropertyName("Schema")]
		public int Schema
		{
			get
			{
				return schema;
			}
			set
			{
				schema = value;
			}
		}

		[JsonPropertyName("IncludeImages")]
		public bool IncludeImages
        {
            get
            {
                return includeImages;
            }
            set
            {
                includeImages = value;
            }
        }

		[JsonPropertyName("CreatedUtc")]
		public string CreatedUtc
		{
			get
			{
				return createdUtc;
			}
			set
			{
				createdUtc = value;
			}
		}

		[JsonPropertyName("AppVersion")]
		public string AppVersion
		{
			get
			{
				return appVersion;
			}
			set
			{
				appVersion = value;
			}
		}

		[JsonPropertyName("Sections")]
		public BackupSections Sections
		{
			get
			{
				return sections;
			}
			set
			{
				sections = value;
			}
		}
	}

	/// <summary>
	/// Lists and settings start non-null so an empty export writes empty arrays. A JSON null in the
	/// file can still replace them.
	/// </summary>
	public sealed class BackupSections
	{
        /// <summary>
        /// BuildBackupBytes appends to this list in place rather than assigning a new one.
        /// </summary>
        private List<BackupClip> clips = new List<BackupClip>();

        private List<BackupSnippet> snippets = new List<BackupSnippet>();

        /// <summary>
        /// Stays the empty default unless BuildBackupBytes swaps in the caller's list, and
        /// ParseAndValidate refills it when a file sets it to null.
        /// </summary>
        private List<BackupImage> images = new List<BackupImage>();

        private BackupSettingsDto settings = new BackupSettingsDto();

		[JsonPropertyName("Clips")]
		public List<BackupClip> Clips
        {
            get
            {
                return clips;
            }
            set
            {
                clips = value;
            }
        }

        [JsonPropertyName("Snippets")]
		public List<BackupSnippet> Snippets
        {
            get
            {
                return snippets;
            }
            set
            {
                snippets = value;
            }
        }

        [JsonPropertyName("Images")]
		public List<BackupImage> Images
        {
            get
            {
                return images;
            }
            set
            {
                images = value;
            }
        }

        [JsonPropertyName("Settings")]
		public BackupSettingsDto Settings
        {
            get
            {
                return settings;
            }
            set
            {
                settings = value;
            }
        }
	}

	/// <summary>
	/// Holds only static members and no instance state, so each call works only on its arguments
	/// and SerializerOptions.
	/// </summary>
	public sealed class BackupService
	{
		/// <summary>
		/// Never-ignore writes null properties as well. JsonPropertyName attributes pin the JSON
		/// keys, so renaming a C# property does not change the file format.
		/// </summary>
		private static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions
		{
			WriteIndented = false,
			DefaultIgnoreCondition = JsonIgnoreCondition.Never
		};

		/// <summary>
		/// Serializes everything to UTF-8 JSON, then compresses and encrypts it through Pack. clips
		/// and snippets must be non-null because they are enumerated directly. Null strings become
		/// empty strings, and local times are stored as UTC round-trip ("o") strings.
		/// </summary>
		public static byte[] BuildBackupBytes(IReadOnlyList<ClipItem> clips, IReadOnlyList<SnippetItem> snippets, AppSettings settings, string password, bool includeImages = false, List<BackupImage> images = null)
        {
			// Settings are mapped first. FromAppSettings dereferences its argument, so a null
			// settings throws NullReferenceException before any clip is read.
			BackupSections backupSections = new BackupSections
			{
				Settings = BackupSettingsDto.FromAppSettings(settings)
			};
			// CreatedUtc is read from the clock once, so the whole export carries one creation
			// time.
			BackupRoot backupRoot = new BackupRoot
			{
				Schema = 1,
				CreatedUtc = DateTime.UtcNow.ToString("o"),
				AppVersion = "Norrolia",
				IncludeImages = includeImages,
				Sections = backupSections
			};
			// ToUniversalTime leaves a Utc value unchanged and treats an Unspecified one as local.
			// The "o" format then gives text shaped like yyyy-MM-ddTHH:mm:ss.fffffffZ, which
			// ParseTimestamp reads back as UTC.
			foreach (ClipItem clip in clips)
			{
				backupSections.Clips.Add(new BackupClip
				{
					Content = (clip.Content ?? string.Empty),
					TimestampUtc = clip.Timestamp.ToUniversalTime().ToString("o"),
					IsPinned = clip.IsPinned,
					IsSensitive = clip.IsSensitive,
					SensitiveType = (clip.SensitiveType ?? string.Empty)
				});
			}
			// Same conversion as for clips, applied to CreatedAt, so snippets round-trip through
			// ParseTimestamp the same way.
			foreach (SnippetItem snippet in snippets)
			{
				backupSections.Snippets.Add(new BackupSnippet
				{
					Title = (snippet.Title ?? string.Empty),
					Shortcut = (snippet.Shortcut ?? string.Empty),
					Content = (snippet.Content ?? string.Empty),
					CreatedAtUtc = snippet.CreatedAt.ToUniversalTime().ToString("o")
				});
			}
			// Images are kept only when includeImages is true and a list was given. The caller's
			// list is assigned, not copied.
			if (includeImages && images != null)
			{
				backupSections.Images = images;
			}
			// The whole JSON document is built in memory, then Pack gzips it, encrypts it with a
			// key derived from the password, and prefixes its 58-byte header. An empty password
			// makes Pack throw ArgumentException at this point.
			return BackupCryptoService.Pack(JsonSerializer.SerializeToUtf8Bytes(backupRoot, SerializerOptions), password);
		}

		public static void WriteBackupFile(string destinationPath, byte[] fileBytes)
		{
			// Only null, empty or whitespace paths are caught here. Other bad paths fail inside
			// the File calls with their own exceptions.
			if (string.IsNullOrWhiteSpace(destinationPath))
			{
				throw new ArgumentException("Chemin de fichier invalide.", "destinationPath");
			}
			// Writing to a side file and moving it over the target means an interrupted write
			// leaves an existing backup untouched. An older file with the .tmp name is
			// overwritten.
			string tempPath = destinationPath + ".tmp";
			File.WriteAllBytes(tempPath, fileBytes);
			// If the move throws, the .tmp file stays on disk next to the destination and the
			// destination keeps its previous contents.
			File.Move(tempPath, destinationPath, overwrite: true);
		}

		/// <summary>
		/// Order is decrypt, parse, shape check, then schema check. A wrong password therefore
		/// fails before any JSON is read.
		/// </summary>
		public static BackupRoot ParseAndValidate(byte[] fileBytes, string password)
		{
            // Unpack raises BackupException for a foreign header, a newer header version,
            // out-of-range key parameters or a failed authentication check, so only authenticated,
            // decompressed JSON reaches the parser.
            byte[] json = BackupCryptoService.Unpack(fileBytes, password);
			BackupRoot backupRoot;
			try
			{
				// Uses the same options as export, so the JsonPropertyName keys written by
				// BuildBackupBytes are the ones matched here.
				backupRoot = JsonSerializer.Deserialize<BackupRoot>(json, SerializerOptions);
			}
			catch (Exception)
			{
				// Every parsing failure, such as malformed JSON or a value of the wrong type, is
				// reported with the same error code as a wrong password, but with a different
				// message.
				throw new BackupCryptoService.BackupException(BackupCryptoService.BackupError.MauvaisMotDePasseOuCorrompu, "Fichier corrompu ou format non pris en charge.");
			}
			// The JSON literal null deserializes to a null root, and "Sections": null gives a null
			// Sections. Both are rejected with the same error code.
			if (backupRoot == null || backupRoot.Sections == null)
			{
				throw new BackupCryptoService.BackupException(BackupCryptoService.BackupError.MauvaisMotDePasseOuCorrompu, "Contenu de sauvegarde invalide.");
			}
			// Exports made without images may carry a null list. It is normalized so callers can
			// enumerate without a null check.
			if (backupRoot.Sections.Images == null)
			{
				backupRoot.Sections.Images = new List<BackupImage>();
			}
			// Schemas above 1 are rejected only after parsing, because the number lives inside the
			// encrypted JSON.
			if (backupRoot.Schema > 1)
			{
				// Example: Schema 2 is rejected here, while a file with no Schema key keeps the
				// default 1 and passes. Zero or negative values also pass this check.
				throw new BackupCryptoService.BackupException(BackupCryptoService.BackupError.VersionTropRecente, "Sauvegarde créée par une version plus récente — mettez à jour Norrolia.");
			}
			return backupRoot;
		}

		/// <summary>
		/// Inverse of the clip mapping in BuildBackupBytes. Null input returns an empty list, and
		/// null strings become empty strings.
		/// </summary>
		public static List<ClipItem> ToClipItems(IEnumerable<BackupClip> clips)
		{
			// A new list is built on every call, so the caller owns the result and may change it
			// freely.
			List<ClipItem> list = new List<ClipItem>();
			if (clips == null)
			{
				return list;
			}
			// Each element is dereferenced, so the list must not contain null entries.
			foreach (BackupClip backupClip in clips)
			{
				// Timestamp comes back as local time. A clip exported by BuildBackupBytes
				// therefore returns with the same instant, now in local Kind.
				list.Add(new ClipItem
				{
					Content = (backupClip.Content ?? string.Empty),
					Timestamp = ParseTimestamp(backupClip.TimestampUtc),
					IsPinned = backupClip.IsPinned,
					IsSensitive = backupClip.IsSensitive,
					SensitiveType = (backupClip.SensitiveType ?? string.Empty)
				});
			}
			return list;
		}

		/// <summary>
		/// Same rules as ToClipItems, applied to snippets.
		/// </summary>
		public static List<SnippetItem> ToSnippetItems(IEnumerable<BackupSnippet> snippets)
		{
			List<SnippetItem> list = new List<SnippetItem>();
			if (snippets == null)
			{
				return list;
			}
			foreach (BackupSnippet backupSnippet in snippets)
			{
				// CreatedAt goes through the same ParseTimestamp path as clip timestamps.
				list.Add(new SnippetItem
				{
					Title = (backupSnippet.Title ?? string.Empty),
					Shortcut = (backupSnippet.Shortcut ?? string.Empty),
					Content = (backupSnippet.Content ?? string.Empty),
					CreatedAt = ParseTimestamp(backupSnippet.CreatedAtUtc)
				});
			}
			return list;
		}

		/// <summary>
		/// RoundtripKind keeps a trailing "Z" as UTC, so ToLocalTime converts it back to the local
		/// clock. A null or unparseable value falls back to the current local time instead of
		/// failing the import.
		/// </summary>
		private static DateTime ParseTimestamp(string value)
		{
			// Three cases: text ending in Z gives a Utc value that ToLocalTime converts, text with
			// an offset such as +02:00 gives a Local value that ToLocalTime returns unchanged, and
			// text with no zone gives Unspecified, which ToLocalTime treats as UTC. Null and empty
			// strings fail TryParse.
			if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime result))
			{
				return result.ToLocalTime();
			}
			// Items whose time could not be read are stamped with the moment of import, so they
			// look new and two imports of one file give them different times.
			return DateTime.Now;
		}
	}

	/// <summary>
	/// Flat copy of the exported preferences. The JSON keys are fixed by the attributes.
	/// </summary>
	public sealed class BackupSettingsDto
	{
        private bool startWithWindows;

        private bool windowsHelloEnabled;

        private bool qpwAlwaysOnTop;

        private bool autoEncryptMotDePasse;

        private bool autoEncryptCleApi;

        private bool autoEncryptIban;

        private bool autoEncryptCarteBancaire;

        private bool autoEncryptTokenCrypto;

        private bool autoEncryptLicenceLogiciel;

        private bool autoEncryptCodeWiFi;

        private bool autoEncryptNoteConfidentielle;

        /// <summary>
        /// Integer settings read as 0 when the key is missing from the JSON, because nothing here
        /// assigns another default.
        /// </summary>
        private int historyLimit;

        private int sensitiveClipClearDelaySeconds;

        private int vaultAutoLockTimeoutSeconds;

        /// <summary>
        /// Stored as a plain int. No value is checked against any allowed set in this file.
        /// </summary>
        private int clipStackMode;

        private int retentionDays;

        private string appTheme = string.Empty;

        private string selectedDesign = string.Empty;

        private string language = string.Empty;

        private string qpwShortcut = string.Empty;

        private string clipStackShortcut = string.Empty;

        /// <summary>
        /// A single string copied as-is. Nothing here splits or checks its contents.
        /// </summary>
        private string excludedApps = string.Empty;

        [JsonPropertyName("StartWithWindows")]
		public bool StartWithWindows
        {
            get
            {
                return startWithWindows;
            }
            set
            {
                startWithWindows = value;
            }
        }

        [JsonPropertyName("AppTheme")]
		public string AppTheme
        {
            get
            {
                return appTheme;
            }
            set
            {
                appTheme = value;
            }
        }

        [JsonPropertyName("SelectedDesign")]
		public string SelectedDesign
        {
            get
            {
                return selectedDesign;
            }
            set
            {
                selectedDesign = value;
            }
        }

        [JsonPropertyName("Language")]
		public string Language
        {
            get
            {
                return language;
            }
            set
            {
                language = value;
            }
        }

        [JsonPropertyName("HistoryLimit")]
		public int HistoryLimit
        {
            get
            {
                return historyLimit;
            }
            set
            {
                historyLimit = value;
            }
        }

        [JsonPropertyName("SensitiveClipClearDelaySeconds")]
		public int SensitiveClipClearDelaySeconds
        {
            get
            {
                return sensitiveClipClearDelaySeconds;
            }
            set
            {
                sensitiveClipClearDelaySeconds = value;
            }
        }

        [JsonPropertyName("QPWShortcut")]
		public string QPWShortcut
        {
            get
            {
                return qpwShortcut;
            }
            set
            {
                qpwShortcut = value;
            }
        }

        [JsonPropertyName("ClipStackShortcut")]
		public string ClipStackShortcut
        {
            get
            {
                return clipStackShortcut;
            }
            set
            {
                clipStackShortcut = value;
            }
        }

        [JsonPropertyName("VaultAutoLockTimeoutSeconds")]
		public int VaultAutoLockTimeoutSeconds
        {
            get
            {
                return vaultAutoLockTimeoutSeconds;
            }
            set
            {
                vaultAutoLockTimeoutSeconds = value;
            }
        }

        [JsonPropertyName("WindowsHelloEnabled")]
		public bool WindowsHelloEnabled
        {
            get
            {
                return windowsHelloEnabled;
            }
            set
            {
                windowsHelloEnabled = value;
            }
        }

        [JsonPropertyName("QPWAlwaysOnTop")]
		public bool QPWAlwaysOnTop
        {
            get
            {
                return qpwAlwaysOnTop;
            }
            set
            {
                qpwAlwaysOnTop = value;
            }
        }

        [JsonPropertyName("ClipStackMode")]
		public int ClipStackMode
        {
            get
            {
                return clipStackMode;
            }
            set
            {
                clipStackMode = value;
            }
        }

        [JsonPropertyName("RetentionDays")]
		public int RetentionDays
        {
            get
            {
                return retentionDays;
            }
            set
            {
                retentionDays = value;
            }
        }

        [JsonPropertyName("ExcludedApps")]
		public string ExcludedApps
        {
            get
            {
                return excludedApps;
            }
            set
            {
                excludedApps = value;
            }
        }

        [JsonPropertyName("AutoEncryptMotDePasse")]
		public bool AutoEncryptMotDePasse
        {
            get
            {
                return autoEncryptMotDePasse;
            }
            set
            {
                autoEncryptMotDePasse = value;
            }
        }

        [JsonPropertyName("AutoEncryptCleApi")]
		public bool AutoEncryptCleApi
        {
            get
            {
                return autoEncryptCleApi;
            }
            set
            {
                autoEncryptCleApi = value;
            }
        }

        /// <summary>
        /// The JSON key is spelled AutoEncryptIBAN, unlike the field name, and the attribute keeps
        /// it that way whatever the property is called.
        /// </summary>
        [JsonPropertyName("AutoEncryptIBAN")]
		public bool AutoEncryptIBAN
        {
            get
            {
                return autoEncryptIban;
            }
            set
            {
                autoEncryptIban = value;
            }
        }

        [JsonPropertyName("AutoEncryptCarteBancaire")]
		public bool AutoEncryptCarteBancaire
        {
            get
            {
                return autoEncryptCarteBancaire;
            }
            set
            {
                autoEncryptCarteBancaire = value;
            }
        }

        [JsonPropertyName("AutoEncryptTokenCrypto")]
		public bool AutoEncryptTokenCrypto
        {
            get
            {
                return autoEncryptTokenCrypto;
            }
            set
            {
                autoEncryptTokenCrypto = value;
            }
        }

        [JsonPropertyName("AutoEncryptLicenceLogiciel")]
		public bool AutoEncryptLicenceLogiciel
        {
            get
            {
                return autoEncryptLicenceLogiciel;
            }
            set
            {
                autoEncryptLicenceLogiciel = value;
            }
        }

        [JsonPropertyName("AutoEncryptCodeWiFi")]
		public bool AutoEncryptCodeWiFi
        {
            get
            {
                return autoEncryptCodeWiFi;
            }
            set
            {
                autoEncryptCodeWiFi = value;
            }
        }

        [JsonPropertyName("AutoEncryptNoteConfidentielle")]
		public bool AutoEncryptNoteConfidentielle
        {
            get
            {
                return autoEncryptNoteConfidentielle;
            }
            set
            {
                autoEncryptNoteConfidentielle = value;
            }
        }

        /// <summary>
        /// s must be non-null. Values are copied as-is with no range checks.
        /// </summary>
        public static BackupSettingsDto FromAppSettings(AppSettings s)
        {
			// A setting left out of this initializer would carry its field default (false, 0 or an
			// empty string) into every export, so each new setting needs a field, a property and a
			// line here.
			return new BackupSettingsDto
			{
				StartWithWindows = s.StartWithWindows,
				AppTheme = s.AppTheme,
				SelectedDesign = s.SelectedDesign,
				Language = s.Language,
				HistoryLimit = s.HistoryLimit,
				SensitiveClipClearDelaySeconds = s.SensitiveClipClearDelaySeconds,
				QPWShortcut = s.QPWShortcut,
				ClipStackShortcut = s.ClipStackShortcut,
				VaultAutoLockTimeoutSeconds = s.VaultAutoLockTimeoutSeconds,
				WindowsHelloEnabled = s.WindowsHelloEnabled,
				QPWAlwaysOnTop = s.QPWAlwaysOnTop,
				ClipStackMode = s.ClipStackMode,
				RetentionDays = s.RetentionDays,
				ExcludedApps = s.ExcludedApps,
				AutoEncryptMotDePasse = s.AutoEncryptMotDePasse,
				AutoEncryptCleApi = s.AutoEncryptCleApi,
				AutoEncryptIBAN = s.AutoEncryptIBAN,
				AutoEncryptCarteBancaire = s.AutoEncryptCarteBancaire,
				AutoEncryptTokenCrypto = s.AutoEncryptTokenCrypto,
				AutoEncryptLicenceLogiciel = s.AutoEncryptLicenceLogiciel,
				AutoEncryptCodeWiFi = s.AutoEncryptCodeWiFi,
				AutoEncryptNoteConfidentielle = s.AutoEncryptNoteConfidentielle
			};
        }
    }

	/// <summary>
	/// Snippet as stored in the export. CreatedAtUtc holds a round-trip UTC string that
	/// ParseTimestamp reads back.
	/// </summary>
	public sealed class BackupSnippet
	{
		/// <summary>
		/// Fields default to empty strings, so a missing JSON key reads as "". An explicit JSON
		/// null reads as null, which ToSnippetItems turns into "".
		/// </summary>
		private string title = string.Empty;

		private string shortcut = string.Empty;
		private string content = string.Empty;
		/// <summary>
		/// An empty value here fails parsing, so ParseTimestamp gives such a snippet the import
		/// time.
		/// </summary>
		private string createdAtUtc = string.Empty;

		[JsonPropertyName("Title")]
		public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        [JsonPropertyName("Shortcut")]
		public string Shortcut
        {
            get
            {
                return shortcut;
            }
            set
            {
                shortcut = value;
            }
        }

        [JsonPropertyName("Content")]
		public string Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}

		[JsonPropertyName("CreatedAtUtc")]
		public string CreatedAtUtc
		{
			get
			{
				return createdAtUtc;
			}
			set
			{
				createdAtUtc = value;
			}
		}
	}
}
