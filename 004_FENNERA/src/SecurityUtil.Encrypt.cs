/*
 * Collects byte and string transforms: a position-keyed XOR, MD5 as uppercase hex, DES to and from
 * Base64 with a caller key, plain Base64, HMAC-SHA256, and AES string encryption using the class's
 * Key and IV constants. IosCrc chains Encrypt into MD5Encrypt32. DecryptString reads only what
 * EncryptString wrote with the same Key and IV. Its two-argument overload turns any failure into
 * the caller's default.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FENNERA {
	internal class SecurityUtil {
		/// <summary>
		/// 密钥
		/// </summary>
		//这两个设定的要大于等于16位，但是byte[]建议要32位。不能超过这个极限呀～超过了就截取呀
		private const string Key = "abcdefghijklmnop";

		private const string IV = "bcdefghijklmnopa";

		/// <summary>
		/// 实现加密
		/// </summary>
		public static byte[] EncodeBytes_bs1(byte[] bytes, int offSet) {
			int length = bytes.Length;
			byte[] result = new byte[length];
			// XORs byte i with (i + length/2 + offSet) cut to a byte. For 4 bytes and offSet 1 the
			// keys are 3, 4, 5 and 6. The result is a new array and the input is left unchanged.
			int add = length / 2 + offSet;
			for (int i = 0; i < length; ++i) {
				byte key = (byte)(i + add);
				key = (byte)(key % 256);
				byte ch = bytes[i];
				byte temp = (byte)(ch ^ key);
				result[i] = temp;
			}

			return result;
		}

		/// <summary>
		/// XOR undoes itself, so decoding is the same call. It needs the same offSet, and because
		/// XOR keeps the length, the length/2 term matches too.
		/// </summary>
		public static byte[] DecodeBytes_bs1(byte[] bytes, int offSet) {
			return EncodeBytes_bs1(bytes, offSet);
		}

		//md5加密
		public static string MD5Encrypt32(string password) {
			string cl = password;
			string pwd = "";
			byte[] bytes = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(cl));

			// Each of the 16 digest bytes adds two uppercase hex digits, so the result is always
			// 32 characters; byte 0x0A becomes "0A".
			for (int i = 0; i < bytes.Length; i++) {
				pwd = pwd + bytes[i].ToString("X2");
			}

			return pwd;
		}

		//DES加密
		public static string Encrypt(string str, string sKey) {
			// Only the first 8 characters of sKey are used, as both the DES key and the IV. A
			// shorter key throws ArgumentOutOfRangeException, and keys that share those 8
			// characters encrypt alike. Non-ASCII characters give more than 8 UTF-8 bytes, which
			// DES rejects.
			sKey = sKey.Substring(0, 8);
			var des = new DESCryptoServiceProvider();
			byte[] inputByteArray = Encoding.UTF8.GetBytes(str);
			des.Key = Encoding.UTF8.GetBytes(sKey);
			des.IV = Encoding.UTF8.GetBytes(sKey);
			var ms = new System.IO.MemoryStream();
			var cs = new System.Security.Cryptography.CryptoStream(ms, des.CreateEncryptor(),
			                                                       System.Security.Cryptography.CryptoStreamMode.Write);
			cs.Write(inputByteArray, 0, inputByteArray.Length);
			cs.FlushFinalBlock();
			return System.Convert.ToBase64String(ms.ToArray());
		}

		/// <summary>
		/// DES解密字符串
		/// </summary>
		/// <param name="pToDecrypt">待解密的字符串</param>
		/// <param name="sKey">密钥,且必须为8位</param>
		/// <returns>解密后的字符串</returns>
		public static string Decrypt(string pToDecrypt, string sKey) {

			// Needs the same first 8 key characters as Encrypt. Text that isn't Base64 fails in
			// FromBase64String, and a wrong key or damaged data typically fails at FlushFinalBlock
			// on the padding.
			sKey = sKey.Substring(0, 8);
			var des = new DESCryptoServiceProvider();
			byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);

			des.Key = Encoding.UTF8.GetBytes(sKey);
			des.IV = Encoding.UTF8.GetBytes(sKey);
			var ms = new System.IO.MemoryStream();
			var cs = new CryptoStream(ms, des.CreateDecryptor(),
			                          CryptoStreamMode.Write);
			cs.Write(inputByteArray, 0, inputByteArray.Length);
			cs.FlushFinalBlock();
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		//Base64是一种任意二进制到文本字符串的编码方法，常用于在URL、Cookie、网页中传输少量二进制数据
		public static string ParseBase64(string str) {
			// Reverses ToBase64(string): Base64 to bytes, then UTF-8 to text. Invalid Base64
			// throws FormatException.
			byte[] byteArray = Convert.FromBase64String(str);
			return Encoding.UTF8.GetString(byteArray);
		}

		public static string ToBase64(string str) {
			return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(str));
		}

		public static string ToBase64(byte[] bytes) {
			return System.Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// Returns the raw 32-byte digest; pass it to ToBase64(byte[]) to get text.
		/// </summary>
		public static byte[] ComputeHMACSHA256(string message, string secretKey) {
			byte[] keyBytes = Encoding.UTF8.GetBytes(secretKey);
			byte[] messageBytes = Encoding.UTF8.GetBytes(message);

			using (HMACSHA256 hmac = new HMACSHA256(keyBytes)) {
				return hmac.ComputeHash(messageBytes);
			}
		}
		#region 密码加密

		/// <summary>
		/// 对字符串进行aes加密
		/// </summary>
		/// <param name="plainText">被加密的明文</param>
		/// <returns>密文Bate64编码</returns>
		internal static string EncryptString(string plainText) {
			// Null or empty text throws. Key and IV are each 16 ASCII characters, so AES runs with
			// a 128-bit key and a 16-byte IV.
			if (plainText == null || plainText.Length <= 0) {
				throw new ArgumentNullException("plainText");
			}

			if (Key.Length <= 0) {
				throw new ArgumentNullException("Key");
			}

			if (IV.Length <= 0) {
				throw new ArgumentNullException("IV");
			}

			byte[] encrypted;

			// 创建AesCryptoServiceProvider的新实例
			using (Aes aes = Aes.Create()) {
				aes.Key = Encoding.ASCII.GetBytes(Key);
				aes.IV = Encoding.ASCII.GetBytes(IV);

				// 创建加密解密器
				ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

				// 用于加密的流

				using (MemoryStream msEncrypt = new MemoryStream()) {
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
						using (StreamWriter swEncrypt = new StreamWriter(csEncrypt, Encoding.UTF8)) {
							// 把所有的数据先写入到内存流
							swEncrypt.Write(plainText);
						}

						// ToArray runs after the StreamWriter's using block ends. Disposing the
						// writer flushes it and closes the CryptoStream, which writes the final
						// padded block. Reading inside that block would miss the last block.
						encrypted = msEncrypt.ToArray();
					}
				}
			}

			// convert the encrypted bytes to a Base64
			return Convert.ToBase64String(encrypted);
		}

		/// <summary>
		/// 对字符串进行aes解密
		/// </summary>
		/// <param name="cipherStr">字符串使用Base64编码表示</param>
		/// <returns>明文字符串</returns>
		internal static string DecryptString(string cipherStr) {
			// Base64 decoding runs before the checks. Null or malformed input throws from
			// FromBase64String, while an empty string decodes to no bytes and throws
			// ArgumentNullException at the length check.
			byte[] bytes = Convert.FromBase64String(cipherStr);
			#region 参数检查

			if (bytes == null || bytes.Length == 0) {
				throw new ArgumentNullException("cipherText");
			}

			if (Key.Length <= 0) {
				throw new ArgumentNullException("Key");
			}

			if (IV.Length <= 0) {
				throw new ArgumentNullException("IV");
			}

			#endregion

			// 用于保存解密的数据
			string plaintext = null;

			// 创建AesCryptoServiceProvider的新实例
			using (Aes aes = Aes.Create()) {
				aes.Key = Encoding.ASCII.GetBytes(Key);
				aes.IV = Encoding.ASCII.GetBytes(IV);

				// 创建解密器
				ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

				// 用于解密的流
				using (MemoryStream msDecrypt = new MemoryStream(bytes)) {
					// Decrypts by reading: the CryptoStream pulls from the ciphertext stream, and
					// ReadToEnd decodes the whole UTF-8 result at once.
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
						using (StreamReader srDecrypt = new StreamReader(csDecrypt, Encoding.UTF8)) {
							// 把解密的结果保存到内存流
							plaintext = srDecrypt.ReadToEnd();
						}
					}
				}
			}

			return plaintext;
		}

		internal static string DecryptString(string cipherStr, string defalueValue) {
			try {
				// Any exception, from bad Base64 to a padding error under a wrong key, leaves
				// defalueValue as the result.
				defalueValue = DecryptString(cipherStr);
			} catch (Exception e) {

			}

			return defalueValue;
		}
		#endregion
	}

}
