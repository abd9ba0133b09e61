/*
 * Encrypts and decrypts strings with DES to and from Base64 text. The key is the first 8
 * characters of a per-device id kept in SharedProperty. GetDeviceId creates and stores a new GUID
 * the first time, so text encrypted here decrypts only while that stored id is unchanged. Encrypt
 * and Decrypt are the static entry points, and the instance methods hold the current ciphertext in
 * mEncryptedPassword.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.bralavel.mobile.shared.DataClasses;

namespace com.bralavel.mobile.shared
{
    class Security
    {
		internal class PasswordEncoder
		{

			internal static string GetDeviceId()
			{
			// An empty stored id counts as missing and is replaced by a fresh GUID.
			if (AccountSettings.GetDepreciatedOrNew("deviceID", "")?.Length > 0)
				return AccountSettings.GetDepreciatedOrNew("deviceID", "");
			else
			{
				var guid = Guid.NewGuid().ToString();
				SharedProperty.Set("deviceID", guid);
				return guid;
			}
			}

			byte[] mInitializationVector = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // Placeholder: supply the 8-byte initialization vector
			string mEncryptedPassword;
			internal PasswordEncoder() { }
			internal PasswordEncoder(string inPassword)
			{

				mEncryptedPassword = EncryptWithByteArray(inPassword, GetDeviceId());
			}


			/// <summary>
			/// Replaces the held ciphertext with the new result, so a later DecryptWithByteArray()
			/// returns this text.
			/// </summary>
			internal string EncryptWithByteArray(string textToEncrypt )
			{
				mEncryptedPassword = EncryptWithByteArray(textToEncrypt, GetDeviceId());
				return mEncryptedPassword;
			}

			private string EncryptWithByteArray(string textToEncrypt, string encryptionKey)

			{

				byte[] rgbKey = new byte[20];
				// A GUID string starts with 8 hex digits, which encode in UTF-8 to the 8-byte key
				// that DES requires.
				rgbKey = Encoding.UTF8.GetBytes(encryptionKey.Substring(0, 8));


				DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();


				byte[] inputByteArray = Encoding.UTF8.GetBytes(textToEncrypt);
				MemoryStream ms = new MemoryStream();

				CryptoStream cs = new CryptoStream(ms, cryptoProvider.CreateEncryptor(rgbKey, mInitializationVector), CryptoStreamMode.Write);

				cs.Write(inputByteArray, 0, inputByteArray.Length);

				cs.FlushFinalBlock();
				// FlushFinalBlock adds the provider's default PKCS7 padding. For example, 5 input
				// bytes become one 8-byte block, which is 12 Base64 characters.
				return Convert.ToBase64String(ms.ToArray());

			}

			internal string DecryptWithByteArray()
			{
				string key = GetDeviceId();
				return DecryptWithByteArray(mEncryptedPassword, key);
			}

			string DecryptWithByteArray(string encryptedText, string encryptionKey)

			{

				// An empty ciphertext or an empty key gives an empty string instead of an error.
				if (string.IsNullOrEmpty(encryptedText))
				{

					return string.Empty;

				}

				if (string.IsNullOrEmpty(encryptionKey))

				{

					return string.Empty;

				}


				try
				{

					byte[] rgbKey = new byte[20];

					rgbKey = Encoding.UTF8.GetBytes(encryptionKey.Substring(0, 8));


					DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

					byte[] inputByteArray = Convert.FromBase64String(encryptedText);

					MemoryStream ms = new MemoryStream();


					CryptoStream cs = new CryptoStream(ms, cryptoProvider.CreateDecryptor(rgbKey, mInitializationVector), CryptoStreamMode.Write);

					cs.Write(inputByteArray, 0, inputByteArray.Length);

					cs.FlushFinalBlock();

					return Encoding.UTF8.GetString(ms.ToArray());

				}

				catch (Exception ex)

				{

					// Decoding and decryption failures, such as text that is not Base64 or bad
					// padding, reach the caller.
					throw ex;

				}

			}

			internal string EncryptedPassword
			{
				get { return mEncryptedPassword; }
				set { mEncryptedPassword = value; }
			}


			internal static string Encrypt(string value)
			{
				PasswordEncoder pe = new PasswordEncoder();
				return pe.EncryptWithByteArray(value);
			}


			internal static string Decrypt(string value)
			{
				// Only the exact empty string is handled here. Null passes through, and the
				// instance decrypt then returns an empty string for it.
				if (value != "")
				{
					var pe = new PasswordEncoder() { EncryptedPassword = value };
					return pe.DecryptWithByteArray();
				}
				else
					return "";
			
			}

		}

	}
}
