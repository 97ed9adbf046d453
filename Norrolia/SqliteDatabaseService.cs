/*
 * Stores clipboard text clips, image clips, snippets and one vault configuration row in a local
 * SQLite database file under AppPaths.BaseFolder. Each constructor registers the SQLite native
 * provider, resolves the file path and key, runs the two DbMigrator steps and then
 * InitializeDatabase, so later methods can assume the tables exist. Every public method opens its
 * own connection through CreateConnection and disposes it on return; no connection is kept between
 * calls. Adding a clip or image first looks for a duplicate and, if one is found, refreshes its
 * timestamp to move it to the top; the add then runs ManageBatches and MaintainFtsLimit on the
 * same connection. Sensitive text can be stored encrypted and is decrypted for quick paste, while
 * backup export returns stored values as they are and restore replaces tables inside one
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;
using Norrolia.Core;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Norrolia.Data;

public sealed partial class SqliteDatabaseService : IDatabaseService
{
    /// <summary>
    /// Full path of the database file, fixed by whichever constructor runs and passed to both
    /// DbMigrator steps.
    /// </summary>
    private readonly string _dbPath;
    /// <summary>
    /// Key as hex text given to the DbMigrator steps; the first constructor gets it from
    /// DbKeyProvider using a file in the data folder, the third takes it from its caller.
    /// </summary>
    private readonly string _dbKeyHex;
    /// <summary>
    /// Optional services. They stay null with the parameterless constructor, and in the other two
    /// they are assigned only after migration and schema setup have finished.
    /// </summary>
    private readonly ICryptoService? _crypto;
    private readonly IVaultService? _vault;
    private readonly bool _passphraseEncryptionEnabled = true;
    private int _batchSize = 500;
    private int _historyDays = 30;

    public SqliteDatabaseService()
    {
        // Registers the bundled SQLite native provider, which Microsoft.Data.Sqlite needs before
        // any connection is opened, so it runs before the migration and schema steps.
        SQLitePCL.Batteries.Init();
        var dataDir = AppPaths.BaseFolder;
        // CreateDirectory returns without error when the folder already exists, so this line runs
        // on every start.
        Directory.CreateDirectory(dataDir);
        _dbPath = Path.Combine(dataDir, ResourceLookup.GetString(1136848038));
        _dbKeyHex = DbKeyProvider.GetOrCreateInstalledKeyHex(Path.Combine(dataDir, ResourceLookup.GetString(1136834836)));
        // Migration runs before InitializeDatabase so the schema steps work on the migrated file.
        // The backup cleanup runs after it, with the same path and key.
        DbMigrator.MigrateToEncryptedIfNeeded(_dbPath, _dbKeyHex);
        DbMigrator.CleanupClearBackupIfSafe(_dbPath, _dbKeyHex);
        InitializeDatabase();
    }

    /// <summary>
    /// Chains to the parameterless constructor, which does the key lookup, migration and schema
    /// setup, and only then stores the two services.
    /// </summary>
    public SqliteDatabaseService(ICryptoService? crypto, IVaultService? vault) : this()
    {
        _crypto = crypto;
        _vault = vault;
    }

    /// <summary>
    /// Same sequence as the parameterless constructor, except the key comes from the caller and
    /// DbKeyProvider is not used.
    /// </summary>
    public SqliteDatabaseService(ICryptoService? crypto, IVaultService? vault, string dbKeyHex)
    {
        SQLitePCL.Batteries.Init();
        var dataDir = AppPaths.BaseFolder;
        Directory.CreateDirectory(dataDir);
        _dbPath = Path.Combine(dataDir, ResourceLookup.GetString(1136848038));
        _dbKeyHex = dbKeyHex;
        DbMigrator.MigrateToEncryptedIfNeeded(_dbPath, _dbKeyHex);
        DbMigrator.CleanupClearBackupIfSafe(_dbPath, _dbKeyHex);
        InitializeDatabase();
        _crypto = crypto;
        _vault = vault;
    }

    /// <summary>
    /// Initializes the database with all required tables.
    /// Creates tables if they don't exist and adds columns missing from older databases.
    /// </summary>
    public void InitializeDatabase()
    {
        // One connection serves every statement in this method, including those run by the local
        // AddColumnIfMissing, which captures it.
        using var connection = CreateConnection();

        // Create clips table
        var commandText = @"
            CREATE TABLE IF NOT EXISTS Clips (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Content TEXT NOT NULL,
                Timestamp TEXT NOT NULL,
                IsPinned INTEGER NOT NULL DEFAULT 0,
                IsSensitive INTEGER NOT NULL DEFAULT 0,
                SensitiveType TEXT,
                Hash TEXT,
                DeviceId TEXT
            )";

        // Each CREATE uses IF NOT EXISTS, so running this on an existing database leaves current
        // tables and data as they are. Later queries also read ImageId, IsEncrypted, Width and
        // other Clips columns that this statement does not create.
        using var command = connection.CreateCommand();
        command.CommandText = commandText;
        command.ExecuteNonQuery();

        // Create snippets table
        var snippetsCommandText = @"
            CREATE TABLE IF NOT EXISTS Snippets (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Title TEXT NOT NULL,
                Content TEXT NOT NULL,
                CreatedAt TEXT NOT NULL,
                Shortcut TEXT DEFAULT ''
            )";

        using var snippetsCommand = connection.CreateCommand();
        snippetsCommand.CommandText = snippetsCommandText;
        snippetsCommand.ExecuteNonQuery();

        // Create clip images table
        var imagesCommandText = @"
            CREATE TABLE IF NOT EXISTS ClipImages (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Png BLOB NOT NULL,
                Thumbnail BLOB,
                Width INTEGER NOT NULL,
                Height INTEGER NOT NULL,
                Timestamp TEXT NOT NULL,
                IsPinned INTEGER NOT NULL DEFAULT 0,
                Hash TEXT,
                DeviceId TEXT,
                LinkUrl TEXT
            )";

        using var imagesCommand = connection.CreateCommand();
        imagesCommand.CommandText = imagesCommandText;
        imagesCommand.ExecuteNonQuery();

        // Create vault config table
        var vaultCommandText = @"
            CREATE TABLE IF NOT EXISTS VaultConfig (
                Id INTEGER PRIMARY KEY CHECK (Id = 1),
                Salt TEXT NOT NULL,
                VerificationToken TEXT NOT NULL,
                CreatedAt TEXT NOT NULL
            )";

        // CHECK (Id = 1) limits the table to a single row. SaveVaultConfig relies on this by
        // always writing Id 1 with INSERT OR REPLACE.
        using var vaultCommand = connection.CreateCommand();
        vaultCommand.CommandText = vaultCommandText;
        vaultCommand.ExecuteNonQuery();

        // Create full-text search table for snippets
        var snippetsFtsCommandText = @"
            CREATE VIRTUAL TABLE IF NOT EXISTS SnippetsFts USING fts5(
                title, content, shortcut, content=Snippets, content_rowid=Id
            )";

        // An FTS5 external-content table keeps only the search index and reads row values from
        // Snippets through content_rowid=Id. Its column names must match Snippets columns, and
        // SQLite matches them without regard to case.
        using var snippetsFtsCommand = connection.CreateCommand();
        snippetsFtsCommand.CommandText = snippetsFtsCommandText;
        snippetsFtsCommand.ExecuteNonQuery();

        // Add columns missing from older databases
        AddColumnIfMissing(ResourceLookup.GetString(1136839752), ResourceLookup.GetString(1136833821), ResourceLookup.GetString(1136833806));
        var tableName = ResourceLookup.GetString(1136848115);
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136834255), ResourceLookup.GetString(1136834237));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136834172), ResourceLookup.GetString(1136834152));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136834071), ResourceLookup.GetString(1136834053));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136834500), ResourceLookup.GetString(1136834482));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136834406), ResourceLookup.GetString(1136834390));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136834340), ResourceLookup.GetString(1136834324));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136832738), ResourceLookup.GetString(1136832721));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136832664), ResourceLookup.GetString(1136832630));
        AddColumnIfMissing(tableName, ResourceLookup.GetString(1136832572), ResourceLookup.GetString(1136832556));

        // These statements run last, after all tables exist and every column addition has been
        // applied.
        var remainingCommandTexts = new[]
        {
            ResourceLookup.GetString(1136832982),
            ResourceLookup.GetString(1136832904),
            ResourceLookup.GetString(1136832827),
            ResourceLookup.GetString(1136833253),
            ResourceLookup.GetString(1136833199)
        };

        foreach (var remainingCommandText in remainingCommandTexts)
        {
            using var remainingCommand = connection.CreateCommand();
            remainingCommand.CommandText = remainingCommandText;
            remainingCommand.ExecuteNonQuery();
        }

        // Runs the given ALTER statement only when ColumnExists reports the column absent. SQLite
        // rejects ADD COLUMN for a column that already exists, so this check is what lets
        // InitializeDatabase run again on every start.
        void AddColumnIfMissing(string table, string column, string alterCommandText)
        {
            if (ColumnExists(connection, table, column))
                return;

            using var alterCommand = connection.CreateCommand();
            alterCommand.CommandText = alterCommandText;
            alterCommand.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Adds a new clip to the database with optional encryption for sensitive content.
    /// Applies batch management to limit database size.
    /// </summary>
    /// <param name="content">The clip content to add</param>
    public void AddClip(string content, bool isSensitive = false, string sensitiveType = "")
    {
        // Decides whether to encrypt, looks for a duplicate to move to the top, otherwise inserts,
        // and then runs the maintenance calls on this connection.
        using var connection = CreateConnection();

        var contentToStore = content;
        bool isEncrypted = false;
        var settings = App.GetSettingsService();
        // Encryption defaults to on when there is no settings service or no current settings.
        // Otherwise ShouldAutoEncrypt decides per sensitiveType. It has an effect only when
        // isSensitive is true.
        bool shouldEncrypt = settings == null || (settings.Current?.ShouldAutoEncrypt(sensitiveType) ?? true);
        if (isSensitive && shouldEncrypt)
        {
            // A null result from EncryptIfSensitive leaves the clear content in place with
            // isEncrypted false, so the clip takes the plain dedup path below.
            var enc = EncryptIfSensitive(content);
            if (enc != null) { contentToStore = enc; isEncrypted = true; }
        }

        // Look for an existing clip with the same decrypted content and move it to the top
        if (isEncrypted)
        {
            // -1 means no match. AUTOINCREMENT ids start at 1, so it cannot equal a real Id.
            long existingId = -1;
            using (var scanCmd = connection.CreateCommand())
            {
                // Encrypted rows are matched by decrypting each candidate and comparing it with
                // the clear content, not by comparing stored text. The first match ends the scan.
                scanCmd.CommandText = ResourceLookup.GetString(1136833074);
                using var reader = scanCmd.ExecuteReader();
                while (reader.Read())
                {
                    var id = reader.GetInt64(0);
                    var stored = reader.GetString(1);
                    string? decrypted;
                    // A decrypt that throws or returns null counts as no match, so one unreadable
                    // row does not stop the scan.
                    try { decrypted = Decrypt(stored); } catch { decrypted = null; }
                    if (decrypted != null && decrypted == content)
                    {
                        existingId = id;
                        break;
                    }
                }
            }

            // On a match, only the timestamp, the sensitivity fields and ImageId change; the
            // stored ciphertext is kept. The maintenance calls then run and the method returns,
            // skipping the plain dedup below.
            if (existingId != -1)
            {
                using var updCmd = connection.CreateCommand();
                updCmd.CommandText = @"UPDATE Clips SET Timestamp = @timestamp, IsSensitive = @IsSensitive,
                                      SensitiveType = @SensitiveType, ImageId = NULL WHERE Id = @id";
                updCmd.Parameters.AddWithValue("@timestamp", DateTime.Now.ToString("O"));
                updCmd.Parameters.AddWithValue("@IsSensitive", isSensitive ? 1 : 0);
                updCmd.Parameters.AddWithValue("@SensitiveType", sensitiveType);
                updCmd.Parameters.AddWithValue("@id", existingId);
                updCmd.ExecuteNonQuery();
                ManageBatches(connection);
                MaintainFtsLimit(connection);
                return;
            }
        }

        // Content dedup: if the same clip already exists, move it to the top
        using var dupCmd = connection.CreateCommand();
        // Dedup compares the value about to be stored. For an encrypted clip with no decrypted
        // match this is the new ciphertext, and the row is matched only if that exact text is
        // already stored.
        dupCmd.CommandText = ResourceLookup.GetString(1136833324);
        dupCmd.Parameters.AddWithValue("@content", contentToStore);
        // ExecuteScalar returns null when the query yields no row, which sends control to the
        // insert branch.
        var existing = dupCmd.ExecuteScalar();
        // The round-trip "O" format keeps full precision and the local offset, so text ordering by
        // Timestamp follows time order when offsets are equal.
        var timestamp = DateTime.Now.ToString("O");

        if (existing != null)
        {
            using var updCmd = connection.CreateCommand();
            updCmd.CommandText = ResourceLookup.GetString(1136823505);
            updCmd.Parameters.AddWithValue("@timestamp", timestamp);
            updCmd.Parameters.AddWithValue("@IsSensitive", isSensitive ? 1 : 0);
            updCmd.Parameters.AddWithValue("@SensitiveType", sensitiveType);
            // The IsEncrypted parameter name comes from the same lookup in both the update and
            // insert statements, so both write the flag the same way.
            updCmd.Parameters.AddWithValue(ResourceLookup.GetString(1136823372), isEncrypted ? 1 : 0);
            // Convert.ToInt32 throws OverflowException if the stored Id is larger than
            // int.MaxValue.
            updCmd.Parameters.AddWithValue("@id", Convert.ToInt32(existing));
            updCmd.ExecuteNonQuery();
        }
        else
        {
            using var insertCommand = connection.CreateCommand();
            insertCommand.CommandText = ResourceLookup.GetString(1136823353);
            insertCommand.Parameters.AddWithValue("@content", contentToStore);
            insertCommand.Parameters.AddWithValue("@timestamp", timestamp);
            insertCommand.Parameters.AddWithValue("@IsSensitive", isSensitive ? 1 : 0);
            insertCommand.Parameters.AddWithValue("@SensitiveType", sensitiveType);
            insertCommand.Parameters.AddWithValue(ResourceLookup.GetString(1136823372), isEncrypted ? 1 : 0);
            insertCommand.ExecuteNonQuery();
        }

        // Runs for both the update and insert branches. The encrypted-match path above makes the
        // same two calls before it returns.
        ManageBatches(connection);
        MaintainFtsLimit(connection);
    }

    /// <summary>
    /// Adds a new image clip to the database with thumbnail support.
    /// An image with the same hash is moved to the top instead of being stored again.
    /// </summary>
    public void AddImageClip(byte[] pngData, byte[]? thumbPng, int width, int height, string hash)
    {
        // Returns without writing when there is no image data or no hash, because the hash is the
        // dedup key.
        if (pngData == null || pngData.Length == 0 || string.IsNullOrEmpty(hash))
            return;

        using var connection = CreateConnection();

        // Content-hash dedup on images
        using var dupCmd = connection.CreateCommand();
        // With several rows sharing a hash, the newest Id is the one refreshed.
        dupCmd.CommandText = "SELECT Id FROM ClipImages WHERE Hash = @hash ORDER BY Id DESC LIMIT 1";
        dupCmd.Parameters.AddWithValue("@hash", hash);
        var existingId = dupCmd.ExecuteScalar();
        var timestamp = DateTime.Now.ToString("O");

        if (existingId != null)
        {
            // A repeated image refreshes only its Timestamp. Pixels, thumbnail and size of the
            // earlier row are kept and the new data is discarded.
            var updateCommand = new SqliteCommand(@"
                UPDATE ClipImages
                SET Timestamp = @timestamp
                WHERE Id = @id", connection);
            updateCommand.Parameters.AddWithValue("@timestamp", timestamp);
            updateCommand.Parameters.AddWithValue("@id", Convert.ToInt32(existingId));
            updateCommand.ExecuteNonQuery();
        }
        else
        {
            var insertCommand = new SqliteCommand(@"
                INSERT INTO ClipImages (Timestamp, Png, Thumbnail, Width, Height, Hash)
                VALUES (@timestamp, @png, @thumb, @width, @height, @hash)", connection);
            insertCommand.Parameters.AddWithValue("@timestamp", timestamp);
            insertCommand.Parameters.AddWithValue("@png", pngData);
            // A missing thumbnail is written as SQL NULL through DBNull.Value, since the Thumbnail
            // column allows NULL.
            insertCommand.Parameters.AddWithValue("@thumb", (object?)thumbPng ?? DBNull.Value);
            insertCommand.Parameters.AddWithValue("@width", width);
            insertCommand.Parameters.AddWithValue("@height", height);
            insertCommand.Parameters.AddWithValue("@hash", hash);
            insertCommand.ExecuteNonQuery();
        }

        // Image adds run the same two maintenance calls as text clips, plus ManageImageBatches,
        // all on this connection.
        ManageBatches(connection);
        MaintainFtsLimit(connection);
        ManageImageBatches(connection);
    }

    /// <summary>
    /// Retrieves image data from the database by ClipImages row Id.
    /// </summary>
    /// <param name="imageId">The ClipImages.Id</param>
    /// <returns>Image data as byte array, or null if not found</returns>
    public byte[]? GetImageData(int imageId)
    {
        using var connection = CreateConnection();

        // Id is the primary key, so at most one row comes back and only the first Read is needed.
        var command = new SqliteCommand("SELECT Png FROM ClipImages WHERE Id = @id", connection);
        command.Parameters.AddWithValue("@id", imageId);

        using var reader = command.ExecuteReader();
        if (reader.Read())
        {
            return GetBytes(reader, 0);
        }

        return null;
    }

    /// <summary>
    /// Encrypts the given value and stores it in the given row.
    /// </summary>
    public void SecureExistingClip(int clipImageId, string clearContent)
    {
        // When EncryptIfSensitive returns null the method returns and the row is left untouched.
        var encrypted = EncryptIfSensitive(clearContent);
        if (encrypted == null)
            return;

        using var connection = CreateConnection();
        // The encrypted text replaces the Png value of the ClipImages row with this Id. An Id with
        // no row updates nothing.
        var commandText = "UPDATE ClipImages SET Png = @Png WHERE Id = @id";
        var command = new SqliteCommand(commandText, connection);
        command.Parameters.AddWithValue("@Png", encrypted);
        command.Parameters.AddWithValue("@id", clipImageId);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Content is returned exactly as stored, so encrypted clips stay encrypted in the export.
    /// </summary>
    public List<ClipItem> GetClipsForBackup()
    {
        var items = new List<ClipItem>();
        using var connection = CreateConnection();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT Id, Content, Timestamp, IsPinned, IsSensitive, SensitiveType FROM Clips";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            // An unparseable Timestamp becomes the current local time instead of failing the
            // export.
            if (!DateTime.TryParse(reader.GetString(2), out var t))
                t = DateTime.Now;
            items.Add(new ClipItem
            {
                Id = reader.GetInt32(0),
                Content = reader.GetString(1),
                Timestamp = t,
                IsPinned = reader.GetInt32(3) == 1,
                IsSensitive = reader.GetInt32(4) == 1,
                SensitiveType = reader.IsDBNull(5) ? string.Empty : reader.GetString(5),
            });
        }
        return items;
    }

    public List<BackupImage> GetImagesForBackup()
    {
        var list = new List<BackupImage>();
        using var connection = CreateConnection();
        using var command = connection.CreateCommand();
        // Id is not exported; restore gives each image a new Id.
        command.CommandText = "SELECT Timestamp, IsPinned, Png, Thumbnail, Width, Height, Hash FROM ClipImages";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            if (!DateTime.TryParse(reader.GetString(0), out var t))
                t = DateTime.Now;
            list.Add(new BackupImage
            {
                TimestampUtc = t.ToUniversalTime().ToString("O"),
                IsPinned = reader.GetInt32(1) == 1,
                Png = GetBytes(reader, 2),
                Thumbnail = GetBytes(reader, 3),
                Width = reader.IsDBNull(4) ? 0 : reader.GetInt32(4),
                Height = reader.IsDBNull(5) ? 0 : reader.GetInt32(5),
                Hash = reader.IsDBNull(6) ? string.Empty : reader.GetString(6)
            });
        }
        return list;
    }

    public void RestoreFromBackup(List<ClipItem> clips, List<SnippetItem> snippets, List<BackupImage> images, bool replaceImages)
    {
        using var conn = CreateConnection();
        // All deletes and inserts share this transaction, so a failure part way leaves every table
        // as it was before the call.
        using var tx = conn.BeginTransaction();
        try
        {
            // Clips and Snippets are always emptied, even when replaceImages is false and images
            // are kept.
            using (var wipe = conn.CreateCommand())
            {
                wipe.Transaction = tx;
                wipe.CommandText = "DELETE FROM Clips";
                wipe.ExecuteNonQuery();
            }
            using (var wipe2 = conn.CreateCommand())
            {
                wipe2.Transaction = tx;
                wipe2.CommandText = "DELETE FROM Snippets";
                wipe2.ExecuteNonQuery();
            }

            // A null list counts as empty. Inserted clips get new AUTOINCREMENT Ids and a NULL
            // ImageId, so earlier Ids and image links are not carried over.
            foreach (var item in clips ?? new List<ClipItem>())
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = "INSERT INTO Clips (Content, Timestamp, IsPinned, IsSensitive, SensitiveType, ImageId) VALUES (@content, @t, @p, @s, @st, NULL)";
                cmd.Parameters.AddWithValue("@content", item.Content ?? string.Empty);
                cmd.Parameters.AddWithValue("@t", item.Timestamp.ToString("O"));
                cmd.Parameters.AddWithValue("@p", item.IsPinned ? 1 : 0);
                cmd.Parameters.AddWithValue("@s", item.IsSensitive ? 1 : 0);
                cmd.Parameters.AddWithValue("@st", item.SensitiveType ?? string.Empty);
                cmd.ExecuteNonQuery();
            }

            foreach (var item in snippets ?? new List<SnippetItem>())
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = tx;
                // Snippets keep their CreatedAt but get new Ids.
                cmd.CommandText = "INSERT INTO Snippets (Title, Shortcut, Content, CreatedAt) VALUES (@Title, @Shortcut, @content, @date)";
                cmd.Parameters.AddWithValue("@Title", item.Title ?? string.Empty);
                cmd.Parameters.AddWithValue("@Shortcut", item.Shortcut ?? string.Empty);
                cmd.Parameters.AddWithValue("@content", item.Content ?? string.Empty);
                cmd.Parameters.AddWithValue("@date", item.CreatedAt.ToString("O"));
                cmd.ExecuteNonQuery();
            }

            // Images are replaced only when the caller asks for it; otherwise the existing
            // ClipImages rows stay.
            if (replaceImages)
            {
                using (var wipe = conn.CreateCommand())
                {
                    wipe.Transaction = tx;
                    wipe.CommandText = "DELETE FROM ClipImages";
                    wipe.ExecuteNonQuery();
                }

                foreach (var img in images ?? new List<BackupImage>())
                {
                    // Entries with no image data are skipped, because Png is NOT NULL.
                    if (img?.Png == null || img.Png.Length == 0)
                        continue;
                    DateTime ts;
                    // A UTC string such as one ending in Z parses as a UTC value and is converted
                    // to local time before storage. An unparseable value becomes the current local
                    // time.
                    if (!DateTime.TryParse(img.TimestampUtc, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var u))
                        ts = DateTime.Now;
                    else
                        ts = u.ToLocalTime();

                    using var cmd = conn.CreateCommand();
                    cmd.Transaction = tx;
                    cmd.CommandText = "INSERT INTO ClipImages (Timestamp, IsPinned, Png, Thumbnail, Width, Height, Hash) VALUES (@t, @p, @png, @th, @w, @h, @hash)";
                    cmd.Parameters.AddWithValue("@t", ts.ToString("O"));
                    cmd.Parameters.AddWithValue("@p", img.IsPinned ? 1 : 0);
                    cmd.Parameters.AddWithValue("@png", img.Png ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@th", img.Thumbnail ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@w", img.Width);
                    cmd.Parameters.AddWithValue("@h", img.Height);
                    cmd.Parameters.AddWithValue("@hash", img.Hash ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }
            }

            // Commit comes only after every statement has succeeded.
            tx.Commit();
        }
        catch
        {
            // Any exception rolls back all deletes and inserts and is then rethrown to the caller.
            tx.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Retrieves all clips from the database.
    /// </summary>
    /// <returns>Complete list of clips</returns>
    public List<ClipItem> GetAllClips()
    {
        // Rows are built by ReadClip from the thirteen columns selected below.
        var items = new List<ClipItem>();
        using var connection = CreateConnection();
        var command = connection.CreateCommand();
        // Pinned clips come first, then newest first within each group. The column list matches
        // the ones in GetClipsPaged, because all three queries feed ReadClip, which reads them by
        // position.
        command.CommandText = @"
            SELECT c.Id, c.Content, c.Timestamp, c.IsPinned, c.IsSensitive, c.SensitiveType,
                   c.ImageId, c.Width, c.Height, c.LinkUrl, c.Thumbnail, c.Hash, c.DeviceId
            FROM Clips c
            ORDER BY c.IsPinned DESC, c.Timestamp DESC";

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            items.Add(ReadClip(reader));
        }
        return items;
    }

    /// <summary>
    /// Retrieves clips for quick paste, decrypting encrypted content.
    /// </summary>
    public List<ClipItem> GetClipsForQuickPaste()
    {
        var items = new List<ClipItem>();
        using var connection = CreateConnection();
        var command = connection.CreateCommand();
        // IsEncrypted is read only here, to decide which rows need decrypting.
        command.CommandText = @"SELECT Id, Content, Timestamp, IsPinned, IsSensitive, SensitiveType, IsEncrypted
            FROM Clips
            ORDER BY IsPinned DESC, Timestamp DESC";

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var content = reader.GetString(1);
            var isEncrypted = reader.GetInt32(6) == 1;
            if (isEncrypted)
            {
                // A null from Decrypt shows a placeholder text. An exception thrown by Decrypt is
                // not caught here and ends the whole read.
                content = Decrypt(content) ?? "[Error decrypting]";
            }
            // An unparseable Timestamp becomes the current local time.
            if (!DateTime.TryParse(reader.GetString(2), out var t))
                t = DateTime.Now;
            items.Add(new ClipItem
            {
                Id = reader.GetInt32(0),
                Content = content,
                Timestamp = t,
                IsPinned = reader.GetInt32(3) == 1,
                IsSensitive = reader.GetInt32(4) == 1,
                SensitiveType = reader.IsDBNull(5) ? string.Empty : reader.GetString(5),
            });
        }
        return items;
    }

    /// <summary>
    /// Retrieves clips for text search.
    /// </summary>
    public List<ClipItem> GetClipsForSearch()
    {
        // Search uses the same decrypted, pinned-first list as quick paste.
        return GetClipsForQuickPaste();
    }

    /// <summary>
    /// Retrieves a page of unpinned clips. Always includes all pinned items.
    /// </summary>
    public List<ClipItem> GetClipsPaged(int offset, int pageSize)
    {
        // Pinned clips are added in full on every page, and offset and pageSize apply only to
        // unpinned clips.
        var items = new List<ClipItem>();

        using var connection = CreateConnection();

        // Always include all pinned items
        var pinnedCommand = connection.CreateCommand();
        // Runs first, so pinned clips always lead the returned list, newest first.
        pinnedCommand.CommandText = @"
            SELECT c.Id, c.Content, c.Timestamp, c.IsPinned, c.IsSensitive, c.SensitiveType,
                   c.ImageId, c.Width, c.Height, c.LinkUrl, c.Thumbnail, c.Hash, c.DeviceId
            FROM Clips c
            WHERE c.IsPinned = 1
            ORDER BY c.Timestamp DESC";

        using (var pinnedReader = pinnedCommand.ExecuteReader())
        {
            while (pinnedReader.Read())
            {
                items.Add(ReadClip(pinnedReader));
            }
        }

        var command = connection.CreateCommand();
        command.CommandText = @"
            SELECT c.Id, c.Content, c.Timestamp, c.IsPinned, c.IsSensitive, c.SensitiveType,
                   c.ImageId, c.Width, c.Height, c.LinkUrl, c.Thumbnail, c.Hash, c.DeviceId
            FROM Clips c
            WHERE c.IsPinned = 0
            ORDER BY c.Timestamp DESC
            LIMIT @limit OFFSET @offset";

        // Example: with 3 pinned clips, offset 20 and pageSize 10, the result holds the 3 pinned
        // clips followed by unpinned rows 21 to 30, at most 13 items. A negative LIMIT removes the
        // limit in SQLite.
        command.Parameters.AddWithValue("@limit", pageSize);
        command.Parameters.AddWithValue("@offset", offset);

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            items.Add(ReadClip(reader));
        }

        return items;
    }

    /// <summary>
    /// Returns the number of unpinned clips currently stored.
    /// </summary>
    public int GetUnpinnedClipsCount()
    {
        // Counts only unpinned clips, the same rows GetClipsPaged pages through with offset and
        // pageSize.
        using var connection = CreateConnection();
        using var cmd = connection.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM Clips WHERE IsPinned = 0";
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public int CountEncryptedClips()
    {
        try
        {
            using var connection = CreateConnection();
            using var cmd = connection.CreateCommand();
            // Counts sensitive clips whose SensitiveType is 'LinkUrl'. Any exception returns -1,
            // which callers can tell apart from a real zero.
            cmd.CommandText = "SELECT COUNT(*) FROM Clips WHERE IsSensitive = 1 AND SensitiveType = 'LinkUrl'";
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
        catch { return -1; }
    }

    public int CountSecureNotes()
    {
        try
        {
            using var connection = CreateConnection();
            using var cmd = connection.CreateCommand();
            // Counts sensitive clips of every other type. A row with a NULL SensitiveType makes
            // the != test NULL, so it is not counted. Failure returns -1.
            cmd.CommandText = "SELECT COUNT(*) FROM Clips WHERE IsSensitive = 1 AND SensitiveType != 'LinkUrl'";
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
        catch { return -1; }
    }

    /// <summary>
    /// Clears all clips from the database (used when clearing history).
    /// </summary>
    public void ClearAllClips()
    {
        // Removes every clip row, pinned ones included. ClipImages, Snippets and VaultConfig are
        // left as they are.
        using var connection = CreateConnection();
        var commandText = "DELETE FROM Clips";
        var command = new SqliteCommand(commandText, connection);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Deletes a single clip by its row Id.
    /// </summary>
    public void DeleteClip(int id)
    {
        using var connection = CreateConnection();

        // An Id with no row deletes nothing and raises no error.
        var command = new SqliteCommand("DELETE FROM Clips WHERE Id = @id", connection);
        command.Parameters.AddWithValue("@id", id);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Toggles the pinned status of a clip item by its row Id.
    /// </summary>
    public void TogglePinClip(int id, bool isPinned)
    {
        using var connection = CreateConnection();
        // Writes the given state instead of flipping the stored one, so calling it twice with true
        // leaves the clip pinned.
        var command = new SqliteCommand("UPDATE Clips SET IsPinned = @pinned WHERE Id = @id", connection);
        command.Parameters.AddWithValue("@pinned", isPinned ? 1 : 0);
        command.Parameters.AddWithValue("@id", id);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Saves vault configuration (salt and verification token) to the database.
    /// </summary>
    /// <param name="salt">Base64-encoded salt</param>
    /// <param name="token">Base64-encoded verification token</param>
    public void SaveVaultConfig(string salt, string token)
    {
        using var connection = CreateConnection();
        // Replacing row 1 keeps a single configuration row and resets CreatedAt on every save.
        var command = new SqliteCommand(
            "INSERT OR REPLACE INTO VaultConfig (Id, Salt, VerificationToken, CreatedAt) VALUES (1, @salt, @token, @date)",
            connection);

        command.Parameters.AddWithValue("@salt", salt);
        command.Parameters.AddWithValue("@token", token);
        command.Parameters.AddWithValue("@date", DateTime.Now.ToString("O"));
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Retrieves vault configuration from the database.
    /// </summary>
    /// <returns>Tuple containing salt and verification token, or (null, null) if not configured</returns>
    public (string? salt, string? token) GetVaultConfig()
    {
        using var connection = CreateConnection();
        var command = new SqliteCommand(
            "SELECT Salt, VerificationToken FROM VaultConfig WHERE Id = 1",
            connection);

        using var reader = command.ExecuteReader();
        if (reader.Read())
        {
            // Both columns are NOT NULL, so GetString does not meet NULL here.
            return (reader.GetString(0), reader.GetString(1));
        }
        return (null, null);
    }

    public void DeleteVaultAndContents()
    {
        using var connection = CreateConnection();
        // The three deletes commit together or not at all. On failure the rollback runs and the
        // exception is rethrown.
        using var transaction = connection.BeginTransaction();
        try
        {
            // Delete encrypted clips (SensitiveType='EncryptedText' or Content has enc: prefix)
            var deleteEncrypted = new SqliteCommand("DELETE FROM Clips WHERE SensitiveType = 'EncryptedText' OR Content LIKE 'enc:%'", connection);
            deleteEncrypted.Transaction = transaction;
            deleteEncrypted.ExecuteNonQuery();

            // Delete secure notes (IsSensitive=1 but SensitiveType != 'LinkUrl')
            var deleteSecure = new SqliteCommand("DELETE FROM Clips WHERE IsSensitive = 1 AND SensitiveType != 'LinkUrl'", connection);
            deleteSecure.Transaction = transaction;
            deleteSecure.ExecuteNonQuery();

            // Clear vault config
            var clearConfig = new SqliteCommand("DELETE FROM VaultConfig", connection);
            clearConfig.Transaction = transaction;
            clearConfig.ExecuteNonQuery();

            // VaultConfig is emptied in the same commit, so after success GetVaultConfig returns
            // (null, null).
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Returns 0 without opening a connection or changing any row.
    /// </summary>
    public int EncryptExistingClips() => 0;

    /// <summary>
    /// Adds a new snippet to the database.
    /// </summary>
    /// <param name="title">Snippet title</param>
    /// <param name="content">Snippet content</param>
    public void AddSnippet(string title, string? shortcut, string content)
    {
        using var connection = CreateConnection();
        var command = new SqliteCommand(
            "INSERT INTO Snippets (Title, Shortcut, Content, CreatedAt) VALUES (@Title, @Shortcut, @content, @date)",
            connection);

        command.Parameters.AddWithValue("@Title", title);
        // A null shortcut is stored as an empty string, matching the column default.
        command.Parameters.AddWithValue("@Shortcut", shortcut ?? string.Empty);
        command.Parameters.AddWithValue("@content", content);
        command.Parameters.AddWithValue("@date", DateTime.Now.ToString("O"));
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Updates an existing snippet in the database.
    /// </summary>
    /// <param name="id">Snippet ID</param>
    /// <param name="title">New title</param>
    /// <param name="shortcut">New shortcut (can be empty)</param>
    /// <param name="content">New content</param>
    public void UpdateSnippet(int id, string title, string? shortcut, string content)
    {
        using var connection = CreateConnection();
        // CreatedAt is not touched, so an edited snippet keeps its place in GetAllSnippets order.
        // An Id with no row updates nothing.
        var command = new SqliteCommand(
            "UPDATE Snippets SET Title = @Title, Shortcut = @Shortcut, Content = @content WHERE Id = @id",
            connection);

        command.Parameters.AddWithValue("@Title", title);
        command.Parameters.AddWithValue("@Shortcut", shortcut ?? string.Empty);
        command.Parameters.AddWithValue("@content", content);
        command.Parameters.AddWithValue("@id", id);

        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Deletes a snippet from the database.
    /// </summary>
    /// <param name="id">Snippet ID</param>
    public void DeleteSnippet(int id)
    {
        using var connection = CreateConnection();
        var command = new SqliteCommand(
            "DELETE FROM Snippets WHERE Id = @id",
            connection);

        // An Id with no row deletes nothing.
        command.Parameters.AddWithValue("@id", id);
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Retrieves all snippets from the database.
    /// </summary>
    /// <returns>List of all snippet items</returns>
    public List<SnippetItem> GetAllSnippets()
    {
        var snippets = new List<SnippetItem>();
        using var connection = CreateConnection();
        var command = connection.CreateCommand();
        // CreatedAt is text in the "O" format, so text ordering puts the newest snippets first
        // when offsets are equal.
        command.CommandText = "SELECT Id, Title, Content, CreatedAt, Shortcut FROM Snippets ORDER BY CreatedAt DESC";

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            snippets.Add(new SnippetItem
            {
                Id = reader.GetInt32(0),
                Title = reader.GetString(1),
                Content = reader.GetString(2),
                CreatedAt = DateTime.Parse(reader.GetString(3)),
                Shortcut = reader.IsDBNull(4) ? string.Empty : reader.GetString(4)
            });
        }

        return snippets;
    }
}
