/*
 * Packs a byte payload into a password-protected export and unpacks it again. Pack gzips the data,
 * derives a 32-byte Argon2id key from the password and a random salt, and seals the data with
 * AES-GCM behind a 58-byte header. Unpack reads that header back, bounds-checks it, re-derives the
 * key from the stored parameters, then decrypts and decompresses. Header bytes 0-41 are bound into
 * the tag, so changing the parameters, salt or nonce makes decryption fail. DerivePortableDbKeyHex
 * reuses the same derivation to give a hex key string, and all three public methods zero the keys
 * they derive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Konscious.Security.Cryptography;
using Norrolia.Core.Models;

namespace Norrolia.Core.Services
{
	public static class BackupCryptoService
	{
		/// <summary>
		/// Carries a BackupError so callers can tell the failure kinds apart without parsing the
		/// message.
		/// </summary>
		public sealed class BackupException : Exception
		{
            private readonly BackupError backupError;

			public BackupError Error => backupError;

			public BackupException(BackupError error, string message)
				: base(message)
			{
                backupError = error;
			}
		}

		public enum BackupError
		{
			None,
			PasNotreFichier,
			VersionTropRecente,
			MauvaisMotDePasseOuCorrompu
		}

		/// <summary>
		/// Only the first four bytes of this value are written by Pack and compared by
		/// HasMagicHeader.
		/// </summary>
		private static readonly byte[] MagicHeader = Encoding.ASCII.GetBytes("MCPASS1");

		public static byte[] Pack(byte[] plaintext, string password)
		{
			if (plaintext == null)
			{
				throw new ArgumentNullException("plaintext");
			}
			if (string.IsNullOrEmpty(password))
			{
				throw new ArgumentException("Mot de passe requis.", "password");
			}
			byte[] compressed;
			int offset;
			byte[] salt;
			byte[] nonce;
			byte[] key;
			byte[] header;
			byte[] ciphertext;
			byte[] tag;
			// Checked arithmetic makes a size overflow, such as 58 plus the ciphertext length,
			// throw instead of wrapping.
			checked
			{
				compressed = Compress(plaintext);
				salt = new byte[16];
				nonce = new byte[12];
				RandomNumberGenerator.Fill(new Span<byte>(salt));
				RandomNumberGenerator.Fill(new Span<byte>(nonce));
				// Uses 131072 KiB (128 MiB) of memory, 3 passes and 1 lane; the same values go
				// into the header so Unpack can re-derive the key.
				key = DeriveKey(password, salt, 131072, 3, 1);
				try
				{
					// Layout: magic 0-3, version 4, memory 5-8, iterations 9-12, parallelism 13,
					// salt 14-29, nonce 30-41, tag 42-57, ciphertext from 58.
					header = new byte[58];
					offset = 0;
					Buffer.BlockCopy(MagicHeader, 0, header, offset, 4);
					offset += 4;
					header[offset++] = 1;
					WriteUInt32(header, ref offset, 131072u);
					WriteUInt32(header, ref offset, 3u);
					header[offset++] = 1;
					Buffer.BlockCopy(salt, 0, header, offset, 16);
					offset += 16;
					Buffer.BlockCopy(nonce, 0, header, offset, 12);
					offset += 12;
					// GCM output is exactly as long as its input, so no extra room is needed.
					ciphertext = new byte[compressed.Length];
					tag = new byte[16];
					// The tag slot is left out of the associated data because it is filled only
					// after encryption.
					ReadOnlySpan<byte> associatedData = new ReadOnlySpan<byte>(header, 0, 42);
					using AesGcm aesGcm = new AesGcm(key, 16);
					aesGcm.Encrypt(nonce, compressed, ciphertext, tag, associatedData);
					Buffer.BlockCopy(tag, 0, header, 42, 16);
					byte[] output = new byte[58 + ciphertext.Length];
					Buffer.BlockCopy(header, 0, output, 0, 58);
					Buffer.BlockCopy(ciphertext, 0, output, 58, ciphertext.Length);
					return output;
				}
				finally
				{
					CryptographicOperations.ZeroMemory(key);
				}
			}
		}

		public static byte[] Unpack(byte[] file, string password)
		{
			if (file == null)
			{
				throw new ArgumentNullException("file");
			}
			if (string.IsNullOrEmpty(password))
			{
				throw new ArgumentException("Mot de passe requis.", "password");
			}
			// At least 58 bytes keeps every fixed header read below in bounds; a 58-byte file has
			// empty ciphertext.
			if (file.Length < 58 || !HasMagicHeader(file))
			{
				throw new BackupException(BackupError.PasNotreFichier, "Ce fichier n'est pas un export Norrolia reconnu.");
			}
			checked
			{
				int offset = 4;
				int version = file[offset++];
				if (version > 1)
				{
					throw new BackupException(BackupError.VersionTropRecente, "Export créé avec une version plus récente — mettez à jour Norrolia.");
				}
				uint memorySize = ReadUInt32(file, ref offset);
				uint iterations = ReadUInt32(file, ref offset);
				byte parallelism = file[offset++];
				// Bounding the parameters by the values Pack writes stops a file from demanding
				// more memory or passes than Pack uses; out-of-range values are reported like a
				// wrong password.
				if (memorySize == 0 || memorySize > 131072 || iterations == 0 || iterations > 3 || parallelism == 0 || parallelism > 1)
				{
					throw new BackupException(BackupError.MauvaisMotDePasseOuCorrompu, "Mot de passe incorrect ou fichier corrompu.");
				}
				int saltLength = 16;
				byte[] salt = new byte[saltLength];
				Buffer.BlockCopy(file, offset, salt, 0, saltLength);
				offset += saltLength;
				int nonceLength = 12;
				byte[] nonce = new byte[nonceLength];
				Buffer.BlockCopy(file, offset, nonce, 0, nonceLength);
				offset += nonceLength;
				int tagLength = 16;
				byte[] tag = new byte[tagLength];
				// The tag is read at fixed offset 42, straight after the nonce, so offset is not
				// advanced for it.
				Buffer.BlockCopy(file, 42, tag, 0, tagLength);
				int cipherLength = file.Length - 58;
				byte[] ciphertext = new byte[cipherLength];
				Buffer.BlockCopy(file, 58, ciphertext, 0, cipherLength);
				byte[] key = DeriveKey(password, salt, (int)memorySize, (int)iterations, parallelism);
				try
				{
					byte[] compressed = new byte[cipherLength];
					ReadOnlySpan<byte> associatedData = new ReadOnlySpan<byte>(file, 0, 42);
					using (AesGcm aesGcm = new AesGcm(key, 16))
					{
						// Decryption verifies the tag over the ciphertext and header bytes 0-41
						// before writing plaintext; a wrong password or any altered byte raises
						// CryptographicException, which is mapped below.
						aesGcm.Decrypt(nonce, ciphertext, tag, compressed, associatedData);
					}
					return Decompress(compressed);
				}
				catch (CryptographicException)
				{
					throw new BackupException(BackupError.MauvaisMotDePasseOuCorrompu, "Mot de passe incorrect ou fichier corrompu.");
				}
				finally
				{
					CryptographicOperations.ZeroMemory(key);
				}
			}
		}

		/// <summary>
		/// Returns a 32-byte key; the UTF-8 password bytes are zeroed here, and clearing the key is
		/// left to the caller.
		/// </summary>
		internal static byte[] DeriveKey(string password, byte[] salt, int memorySize, int iterations, int parallelism)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(password);
			try
            {
				using Argon2id argon2id = new Argon2id(bytes);
				argon2id.Salt = salt;
				argon2id.MemorySize = memorySize;
				argon2id.Iterations = iterations;
				argon2id.DegreeOfParallelism = parallelism;
				return argon2id.GetBytes(32);
			}
			finally
			{
				CryptographicOperations.ZeroMemory(bytes);
			}
		}

		public static string DerivePortableDbKeyHex(string password, byte[] salt)
		{
			if (string.IsNullOrEmpty(password))
			{
				throw new ArgumentException("Mot de passe requis.", "password");
			}
			if (salt == null || salt.Length != 16)
			{
				throw new ArgumentException("Sel invalide — exactement 16 octets attendus (SaltLength=" + 16 + ").", "salt");
			}
			// Uses the same fixed parameters as Pack, so one password and salt always give the
			// same key: 32 bytes, shown as 64 lowercase hex characters.
			byte[] key = DeriveKey(password, salt, 131072, 3, 1);
			try
            {
				return Convert.ToHexString(key).ToLowerInvariant();
			}
			finally
			{
				CryptographicOperations.ZeroMemory(key);
			}
		}

		private static byte[] Compress(byte[] data)
		{
			using MemoryStream memoryStream = new MemoryStream();
			// leaveOpen keeps memoryStream usable after the gzip stream is disposed; that disposal
			// flushes the last block and footer before ToArray.
			using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionLevel.Optimal, leaveOpen: true))
			{
				gZipStream.Write(data, 0, data.Length);
			}
			return memoryStream.ToArray();
		}

		private static byte[] Decompress(byte[] data)
		{
			using MemoryStream stream = new MemoryStream(data);
			using GZipStream gZipStream = new GZipStream(stream, CompressionMode.Decompress);
			using MemoryStream memoryStream = new MemoryStream();
			gZipStream.CopyTo(memoryStream);
			return memoryStream.ToArray();
		}

		/// <summary>
		/// Callers must supply at least four bytes; Unpack checks the length first.
		/// </summary>
		private static bool HasMagicHeader(byte[] data)
		{
			for (int i = 0; i < 4; i++)
			{
				if (data[i] != MagicHeader[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Little-endian: 131072 (0x00020000) is written as 00 00 02 00, and ReadUInt32 reverses
		/// this.
		/// </summary>
		private static void WriteUInt32(byte[] buffer, ref int offset, uint value)
		{
			buffer[offset++] = (byte)value;
			buffer[offset++] = (byte)(value >> 8);
			buffer[offset++] = (byte)(value >> 16);
			buffer[offset++] = (byte)(value >> 24);
		}

		private static uint ReadUInt32(byte[] buffer, ref int offset)
        {
			int value = buffer[offset] | (buffer[offset + 1] << 8) | (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
			checked
			{
				offset += 4;
				// Unchecked: a top byte of 0x80 or more is a large value, not an overflow.
				return unchecked((uint)value);
			}
		}
	}
}
