using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES encryption of text with a key derived from a password. Encrypt gives base64 of salt, IV and
/// the AES-CBC ciphertext of the UTF-8 text.
/// </summary>
public class AESEncryptionVault
{
	private const int SALT_SIZE = 16;
	private const int KEY_SIZE = 32;
	private const int ITERATIONS = 10000;

	private string password;

	public AESEncryptionVault(string _password)
	{
		password = _password;
	}

	public string Encrypt(string _plainText)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(SALT_SIZE);
		using(Aes aes = Aes.Create())
		{
			aes.Key = DeriveKey(salt);
			aes.GenerateIV();
			byte[] plain = Encoding.UTF8.GetBytes(_plainText ?? string.Empty);
			byte[] cipher = aes.EncryptCbc(plain, aes.IV, PaddingMode.PKCS7);

			using(MemoryStream output = new MemoryStream())
			{
				output.Write(salt, 0, salt.Length);
				output.Write(aes.IV, 0, aes.IV.Length);
				output.Write(cipher, 0, cipher.Length);
				return Convert.ToBase64String(output.ToArray());
			}
		}
	}

	private byte[] DeriveKey(byte[] _salt)
	{
		return Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, _salt, ITERATIONS, HashAlgorithmName.SHA256, KEY_SIZE);
	}
}
