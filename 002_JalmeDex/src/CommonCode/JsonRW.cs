/*
 * Turns objects into JSON text and back, either plain or GZIP-compressed and then encrypted
 * through `SaveSecurityUtil`. Saving serialises with `JsonWriter`, optionally compresses and
 * encrypts, and for the file variants writes UTF-8 text. Loading reverses this: decrypt first,
 * then decompress if the result is GZIP data, otherwise try this class's own AES/Base64
 * decryption, then deserialise with `JsonReader`. Errors are absorbed: loads return `default(T)`
 * and the AES helpers return null. The `account_` variants use the local account key and ID from
 * `Game_SaveLoad` instead of the current login info.
 */
using JalmeDex;
using JsonFx.Json;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System;
using UnityEngine;

namespace CommonCode {
	public static class JsonRW {

		/// <summary>
		/// 加载Json
		/// </summary>
		public static T load<T>(string fileName, bool useAes = true) {
			// A missing file yields `default(T)` (null for reference types) instead of an
			// exception.
			if (!File.Exists( fileName )) {
				Debug.Log( "no saveFile : " + fileName );
				return default(T);
			}

			var reader = new StreamReader( fileName );
			var data = reader.ReadToEnd();

			// Steps run in reverse of saving, which compresses and then encrypts: decrypt, then
			// decompress.
			if (useAes) {

				// 尝试使用 msdk 存档
				data = SaveSecurityUtil.DecryptByNowLoginInfo( data );

				// 尝试 GZIP 解压缩, 若失败则作一次兼容， 尝试使用通用写法解密
				if (SG_GZIP.isGZIPData( data )) {
					string tmp = SG_GZIP.Decompress( data );
					// A null from `Decompress` keeps the decrypted text as it was.
					if (tmp != null) { data = tmp; }
				}
				else {
					// 尝试使用通用写法解密
					var tmp = AESDecrypt( data );
					if (tmp != null) { data = tmp; }
				}
			}

			// The reader is closed on both paths; a parse error is logged and gives `default(T)`.
			try {
				// 转换
				T gameSaveData = JsonReader.Deserialize<T>( data );
				reader.Close();
				return gameSaveData;
			}
			catch (Exception e) {
				reader.Close();
				Debug.Log( fileName + " error!" );
				return default(T);
			}
		}

		/// <summary>
		/// Same pipeline as `load`, but on a string, with `useAes` defaulting to false.
		/// </summary>
		public static T loadStr<T>(string rawStr, bool useAes = false) {
			if (useAes) {
				
				// 尝试使用 msdk 存档
				rawStr = SaveSecurityUtil.DecryptByNowLoginInfo( rawStr );
				
				// 尝试 GZIP 解压缩, 若失败则作一次兼容， 尝试使用通用写法解密
				if (SG_GZIP.isGZIPData( rawStr )) {
					string tmp = SG_GZIP.Decompress( rawStr );
					if (tmp != null) { rawStr = tmp; }
				}
				else {
					// 尝试使用通用写法解密
					var tmp = AESDecrypt( rawStr );
					if (tmp != null) { rawStr = tmp; }
				}
			}

			try {
				// 转换
				return JsonReader.Deserialize<T>( rawStr );
			}
			catch (Exception e) {
				// After a first parse failure the decompress-or-AES step is tried once on the
				// current text, then parsing is retried. This lets encrypted text load even when
				// passed with `useAes` false; a second failure gives `default(T)`.
				Ex.log( $"解析错误：{rawStr} \n error:{e}", Color.red );

				// 尝试 GZIP 解压缩, 若失败则作一次兼容， 尝试使用通用写法解密
				if (SG_GZIP.isGZIPData( rawStr )) {
					string tmp = SG_GZIP.Decompress( rawStr );
					if (tmp != null) { rawStr = tmp; }
				} else {
					// 尝试使用通用写法解密
					var tmp = AESDecrypt( rawStr );
					if (tmp != null) { rawStr = tmp; }
				}
				try {
					return JsonReader.Deserialize<T>( rawStr );
				} catch (Exception e_2) {
					Ex.log( $"解析错误2：{rawStr} \n error:{e_2}", Color.red );
					return default( T );
				}

			}
		}

		/// <summary>
		/// 保存json
		/// </summary>
		public static string save(object gameData, string fileName, bool useAes = true, int slot = -1) {
			// Opens in overwrite mode (append false) with UTF-8, so any previous content is
			// replaced.
			var writer = new StreamWriter( fileName, false, System.Text.Encoding.UTF8 );

			// 转换数据
			string data = JsonWriter.Serialize( gameData );

			// 加密
			if (useAes) {
				// 先GZIP压缩数据
				data = SG_GZIP.Compress( data );
				// `slot` is forwarded to `SaveSecurityUtil` unchanged; -1 is the default.
				data = SaveSecurityUtil.EncryptByNowLoginInfo( data, slot );
			}

			// 写入内容
			try {
				writer.Write( data );
				writer.Close();
			}
			catch (Exception e) { writer.Close(); }

			// Returns the exact text that was written; write errors are swallowed, so a returned
			// string does not prove the file was saved.
			return data;
		}

		/// <summary>
		/// `save` without the file write; here `useAes` defaults to false.
		/// </summary>
		public static string saveStr(object gameData, bool useAes = false, int slot = -1) {
			// 转换数据
			string data = JsonWriter.Serialize( gameData );
			// 加密
			if (useAes) {
				// 先GZIP压缩数据
				data = SG_GZIP.Compress( data );
				data = SaveSecurityUtil.EncryptByNowLoginInfo( data, slot );
			}
			// 返回数据
			return data;
		}

		#region 通用加密写法
		/// <summary>
		/// Key and IV used by `AESEncrypt` and `AESDecrypt`, shared by all callers until `initCode`
		/// replaces them.
		/// </summary>
		private static byte[] Key = { //设置密钥Key
								   0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
								   0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
								};

		private static byte[] IV = { //设置向量IV
								  0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
								};

		/// <summary>
		/// 初始化字节组
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="iv">IV</param>
		public static void initCode(byte[] key, byte[] iv) {
			// Stores the arrays by reference. Rijndael needs a 16-, 24- or 32-byte key and a
			// 16-byte IV; other lengths make the cipher calls throw, which the AES helpers turn
			// into null.
			Key = key;
			IV = iv;
		}
		/// <summary>
		/// AES加密
		/// </summary>
		/// <param name="plainStr">原文</param>
		/// <returns>AES(Base64)密文</returns>
		public static string AESEncrypt(this string plainStr) {
			// Flow is UTF-8 bytes, then Rijndael with its default CBC mode and PKCS7 padding, then
			// Base64. Example: a 5-byte string pads to one 16-byte block, which gives 24 Base64
			// characters.
			if (plainStr == null) {
				return null;
			}
			//字符串转UTF8编码的字节组
			byte[] byteStr = null;
			try {
				byteStr = System.Text.Encoding.UTF8.GetBytes( plainStr );
			}
			catch (Exception e) {
				return null;
			}
			string encryptedStr = null;
			//new一个Rijndael类（AES算法的实现）
			Rijndael rMethod = System.Security.Cryptography.Rijndael.Create();
			try {
				//使用指定的Key和IV创建rMethod对象的加密器
				using (MemoryStream msEncrypt = new MemoryStream()) {
					using (CryptoStream csEncrypt = new CryptoStream( msEncrypt, rMethod.CreateEncryptor( Key, IV ), CryptoStreamMode.Write )) {
						// `FlushFinalBlock` must run before `ToArray`, or the padded last block
						// would be missing from the output.
						csEncrypt.Write( byteStr, 0, byteStr.Length );
						//刷新加密流
						csEncrypt.FlushFinalBlock();
						//转为Base64字符串
						encryptedStr = System.Convert.ToBase64String( msEncrypt.ToArray() );
					}
				}
			}
			catch (Exception e) {
			}



			//释放流
			rMethod.Clear();
			//返回密文
			return encryptedStr;
		}

		/// <summary>
		/// AES(Base64)解密
		/// </summary>
		/// <param name="encryptStr">AES(Base64)密文</param>
		/// <returns>原文</returns>
		public static string AESDecrypt(this string encryptStr) {
			// Invalid Base64 returns null at once; a wrong key or bad padding is caught later and
			// also leaves the result null.
			if (encryptStr == null) {
				return null;
			}
			//Base64字符串转字节组
			byte[] byteStr = null;
			try {
				byteStr = System.Convert.FromBase64String( encryptStr );
			}
			catch {
				return null;
			}
			string decryptedStr = null;
			//new一个Rijndael类（AES算法的实现）
			Rijndael rMethod = System.Security.Cryptography.Rijndael.Create();
			try {

				//使用指定的Key和IV创建rMethod对象的解密器
				using (MemoryStream msDecrypt = new MemoryStream()) {
					// Ciphertext is written into a decrypting stream, and the plaintext collects
					// in `msDecrypt`.
					using (CryptoStream csDecrypt = new CryptoStream( msDecrypt, rMethod.CreateDecryptor( Key, IV ), CryptoStreamMode.Write )) {
						csDecrypt.Write( byteStr, 0, byteStr.Length );
						//刷新加密流
						csDecrypt.FlushFinalBlock();
						//UTF8编码的字节组转字符串
						decryptedStr = System.Text.Encoding.UTF8.GetString( msDecrypt.ToArray() );
					}
				}
			}
			catch {
			}

			//释放流
			rMethod.Clear();
			//返回字符
			return decryptedStr;
		}
		#endregion

		public static string account_save(object gameData, string fileName, bool useAes = true) {
			var writer = new StreamWriter( fileName, false, System.Text.Encoding.UTF8 );

			// 转换数据
			string data = JsonWriter.Serialize( gameData );

			// 加密
			if (useAes) {
				// 先GZIP压缩数据
				data = SG_GZIP.Compress( data );
				//开启加密时才加密
				if (Vals.Inst._exVals._encrypt) {
					var fsPkey = Game_SaveLoad.rLocalAccountPkey;
					var fsId = Game_SaveLoad.rLocalAccountId;
					data = SaveSecurityUtil.Encrypt( data, fsPkey, fsId );
				}
			}

			// 写入内容
			try {
				writer.Write( data );
				writer.Close();
			}
			catch (Exception e) { writer.Close(); }

			return data;
		}

		/// <summary>
		/// Unlike `account_save`, this encrypts whenever `useAes` is true, whatever the `_encrypt`
		/// flag says.
		/// </summary>
		public static string account_saveStr(object gameData, bool useAes = true) {
			string data = JsonWriter.Serialize( gameData );
			if (gameData != null) { data.isNull(); }
			if (useAes) {
				data = SG_GZIP.Compress( data );
				var fsPkey = Game_SaveLoad.rLocalAccountPkey;
				var fsId = Game_SaveLoad.rLocalAccountId;
				data = SaveSecurityUtil.Encrypt( data, fsPkey, fsId );
			}
			return data;
		}

		public static T account_loadStr<T>(string rawStr, bool useAes = true) {
			if (useAes) {
				var fsPkey = Game_SaveLoad.rLocalAccountPkey;
				var fsId = Game_SaveLoad.rLocalAccountId;
				// Must use the same local account key and ID that `account_save` used, or the text
				// is not recovered.
				rawStr = SaveSecurityUtil.Decrypt( rawStr, fsPkey, fsId );
				// 尝试 GZIP 解压缩, 若失败则作一次兼容， 尝试使用通用写法解密
				if (SG_GZIP.isGZIPData( rawStr )) {
					string tmp = SG_GZIP.Decompress( rawStr );
					if (tmp != null) { rawStr = tmp; }
				}
				else {
					// 尝试使用通用写法解密
					var tmp = AESDecrypt( rawStr );
					if (tmp != null) { rawStr = tmp; }
				}
			}

			// Any parse failure ends in a logged error and `default(T)`.
			try {
				// 转换
				return JsonReader.Deserialize<T>( rawStr );
			}
			catch (Exception e) {
				try {
					return JsonReader.Deserialize<T>( rawStr );
				}
				catch (Exception e_2) {
					Ex.log( $"解析错误2：{rawStr} \n error:{e_2}", Color.red );
					return default( T );
				}
			}
		}
	}
}
