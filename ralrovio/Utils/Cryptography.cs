/*
 * Encrypts and decrypts strings with AES, with ciphertext carried as Base64, using a key and IV
 * that Init derives from a passphrase with PBKDF2. Init must run before Encrypt or Decrypt, which
 * otherwise dereference a null Encryptor.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ralrovio.Utils
{
	public static class Cryptography
	{
		private static Aes Encryptor = null;

		public static void Init(string key)
		{
			Encryptor = Aes.Create();
			Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 } /* SALT_PLACEHOLDER */);
			// The first 32 derived bytes form the key and the next 16 the IV, so the IV depends
			// only on the passphrase.
			Encryptor.Key = pdb.GetBytes(32);
			Encryptor.IV = pdb.GetBytes(16);
		}

		public static string Encrypt(string plainText)
		{
			if (string.IsNullOrEmpty(plainText))
			{
				return plainText;
			}

			// Text becomes UTF-16 bytes, which Decrypt reverses; null or empty strings pass
			// through unchanged in both directions.
			byte[] input = Encoding.Unicode.GetBytes(plainText);
			using (MemoryStream ms = new MemoryStream())
			{
				using (CryptoStream cs = new CryptoStream(ms, Encryptor.CreateEncryptor(), CryptoStreamMode.Write))
				{
					cs.Write(input, 0, input.Length);
				}
				plainText = Convert.ToBase64String(ms.ToArray());
			}

			return plainText;

		}

		public static string Decrypt(string cipherText)
		{
			if (string.IsNullOrEmpty(cipherText))
			{
				return cipherText;
			}

			// fix
			cipherText = cipherText.Replace(" ", "+");

			// Spaces are turned back into '+' before decoding, since Base64 output can contain '+'
			// but never a space.
			byte[] input = Convert.FromBase64String(cipherText);
			using (MemoryStream ms = new MemoryStream())
			{
				using (CryptoStream cs = new CryptoStream(ms, Encryptor.CreateDecryptor(), CryptoStreamMode.Write))
				{
					cs.Write(input, 0, input.Length);
				}
				cipherText = Encoding.Unicode.GetString(ms.ToArray());
			}
			return cipherText;
		}
	}
}
