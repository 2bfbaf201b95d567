/*
 * Gathers static helpers: Unix time stamps, random strings and ids, MD5 hex digests, and typed
 * reads from LitJson JsonData with fallback defaults. It also covers shuffles, copy-sorting and
 * binary search driven by a caller function, JSON round-trips, and Base64 from files, textures and
 * downloaded images. Every typed JSON getter goes through GetJsonData, so a missing key or a wrong
 * value type yields the given default. GetRandomInt shares one lock-guarded Random, while each
 * shuffle makes its own.
 */
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System;
using System.Collections.Generic;
using FENNERA.LitJson;
using UnityEngine;
using System.IO;

using FENNERA.Extension;
using UnityEngine.Networking;

namespace FENNERA {
	public static class SGTools {
		//时间戳
		public static long GetTimeSeconds() {
			// Counts from the Unix epoch. Convert.ToInt64 rounds the fractional seconds to the
			// nearest whole number, sending halves to even, rather than truncating.
			return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);
		}

		public static long GetTimeMilliseconds() {
			return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds);
		}

		private static readonly char[] _randChars =
		{
			'A', 'B', 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J',
			'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T',
			'U', 'V', 'W', 'X', 'Y', 'Z', '0', '1', '2', '3',
			'4', '5', '6', '7', '8', '9'
		};

		//时间戳+16位随机字符
		public static string CreateDebugOrderId() {
			StringBuilder sb = new StringBuilder();
			// Uses local-time ticks, then 8 characters from GetRandomString, then 8 drawn
			// directly. The id is the tick count followed by 16 symbols from the 36-character
			// alphabet.
			sb.Append(DateTime.Now.Ticks.ToString());
			sb.Append(GetRandomString(8));

			for (int i = 0; i < 8; i++) {
				sb.Append(_randChars.RandGet());
			}

			return sb.ToString();
		}

		//生成长度为length的随机字母数字字符串
		public static string GetRandomString(int length) {
			StringBuilder sb = new StringBuilder();

			// Each character is one pick from the 26 uppercase letters and 10 digits. A length of
			// 0 or less gives an empty string.
			for (int i = 0; i < length; i++) {
				sb.Append(_randChars.RandGet());
			}

			return sb.ToString();
		}

		/// <summary>
		/// md5 Encrypy it
		/// </summary>
		public static string GetMD5Hash(string input) {
			return GetMD5Hash(Encoding.UTF8.GetBytes(input));
		}

		/// <summary>
		/// md5 Encrypy it
		/// </summary>
		public static string GetMD5Hash(byte[] inputBytes) {
			// Create an instance of the MD5 class
			using (MD5 md5 = MD5.Create()) {
				// Compute the hash of the input bytes
				byte[] hashBytes = md5.ComputeHash(inputBytes);

				// Convert the byte array to a hexadecimal string
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hashBytes.Length; i++) {
					// Writes lowercase hex, while the MD5Encrypt32 helpers write uppercase. The
					// same input therefore gives strings that differ in case.
					sb.Append(hashBytes[i].ToString("x2")); // x2 = hexadecimal
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// 获取json的Key值，不存在则默认值
		/// </summary>
		public static JsonData GetJsonData(JsonData json, string key, JsonData def = null) {
			// Arrays, scalars and null are treated as having no keys. Only an object that holds
			// the key returns its value.
			if (json == null || !json.IsObject) {
				return def;
			}

			if (json.ContainsKey(key)) {
				return json[key];
			}

			return def;
		}

		public static JsonData GetObjJsonData(JsonData json, string key, JsonData def = null) {
			// The caller's def is not passed down. A missing key and a present non-object value
			// both fall through to this method's own def.
			var valueJson = GetJsonData(json, key);

			if (valueJson == null || !valueJson.IsObject) {
				return def;
			}

			return valueJson;
		}
		
		public static string GetStringValue(JsonData json, string key, string def = null) {
			var valueJson = GetJsonData(json, key);

			// Only JSON strings count. A number 5 under the key returns def, not "5".
			if (valueJson != null && valueJson.IsString) {
				return valueJson.ToString();
			}

			return def;
		}

		public static bool GetBoolValue(JsonData json, string key, bool def = false) {
			var valueJson = GetJsonData(json, key);

			if (valueJson != null && valueJson.IsBoolean) {
				return (bool)valueJson;
			}

			return def;
		}

		public static int GetIntValue(JsonData json, string key, int def = 0) {
			var valueJson = GetJsonData(json, key);

			// A double is cast, which truncates toward zero: 2.9 gives 2 and -2.9 gives -2. A
			// value flagged IsLong matches neither check and returns def.
			if (valueJson != null) {
				if (valueJson.IsInt) {
					return (int)valueJson;
				}

				if (valueJson.IsDouble) {
					return (int)(double)valueJson;
				}
			}

			return def;
		}

		public static long GetLongValue(JsonData json, string key, long def = 0) {
			var valueJson = GetJsonData(json, key);

			if (valueJson != null) {
				// Accepts both int and long entries. A double is truncated toward zero, as in
				// GetIntValue.
				if (valueJson.IsLong || valueJson.IsInt) {
					return (long)valueJson;
				}

				if (valueJson.IsDouble) {
					return (long)(double)valueJson;
				}
			}

			return def;
		}


		public static double GetDoubleValue(JsonData json, string key, double def = 0) {
			var valueJson = GetJsonData(json, key);

			if (valueJson != null) {
				// An int is widened to double, but a value flagged IsLong matches neither branch
				// and returns def.
				if (valueJson.IsDouble) {
					return (double)valueJson;
				}

				if (valueJson.IsInt) {
					return (int)valueJson;
				}
			}

			return def;
		}


		public static JsonData GetArrayJsonData(JsonData json, string key, JsonData def = null) {
			var valueJson = GetJsonData(json, key);

			if (valueJson == null || !valueJson.IsArray) {
				return def;
			}

			return valueJson;
		}

		public static JsonData GetObjJsonData(JsonData json, int index, JsonData def = null) {
			// All checks run before indexing. A null or non-array json, a negative index, or one
			// at or past Count returns def, and the element found must itself be an object.
			if (json == null || index < 0 || !json.IsArray || index >= json.Count) {
				return def;
			}

			var valueJson = json[index];

			if (!valueJson.IsObject) { return def; }

			return valueJson;
		}

		/// <summary>
		/// 获取json的Key值，不存在则默认值
		/// </summary>
		public static T GetValue<T>(JsonData json, string key, T defalueValue = default) {
			JsonData data = GetJsonData(json, key);
			T result = defalueValue;

			if (data != null) {
				try {
					// Converts by writing the found node back to JSON text and mapping it to T.
					// Both a missing key and a mapping exception return defalueValue.
					result = JsonMapper.ToObject<T>(data.ToJson());
				} catch (Exception e) {
					result = defalueValue;
				}
			}

			return result;
		}

		private static readonly System.Random _random = new System.Random();

		/**生成min，max间的随机整数 */
		public static int GetRandomInt(int min, int max) {
			lock (_random) {
				// Next excludes its upper bound, so adding 1 makes max reachable: GetRandomInt(1,
				// 3) returns 1, 2 or 3. The lock serialises use of the shared System.Random, which
				// is not thread-safe.
				return _random.Next(min, max + 1);
			}
		}

		public static long TryParseLong(string value, long defalueValue) {
			// Null, empty, non-numeric or out-of-range text returns defalueValue.
			bool result = long.TryParse(value, out long myLong);
			return result ? myLong : defalueValue;
		}

		public static void MergeJsonData(JsonData jsonData1, JsonData jsonData2) {
			// Writes every key of jsonData2 into jsonData1 in place. Keys already in jsonData1
			// take jsonData2's value.
			foreach (var key in jsonData2.Keys) {
				jsonData1[key] = jsonData2[key];
			}
		}

		/// <summary>
		/// Shuffles in place with Fisher–Yates. For 3 items it picks a partner for index 2 from
		/// 0..2, then one for index 1 from 0..1, so each of the 6 orders has an equal chance.
		/// Arrays of 0 or 1 items are left untouched.
		/// </summary>
		public static void ShuffleArray<T>(T[] array) {
			System.Random random = new System.Random();

			int count = array.Length;

			// 从末尾开始，逐一向前交换呀
			while (count > 1) {
				count--;

				// 生成 [0, count] 之间的一个随机索呀
				int randomIndex = random.Next(count + 1);

				// 交言
				T temp = array[randomIndex];
				array[randomIndex] = array[count];
				array[count] = temp;
			}
		}

		/// <summary>
		/// Uses the same in-place Fisher–Yates shuffle as ShuffleArray, applied to a List.
		/// </summary>
		public static void ShuffleList<T>(List<T> array) {
			System.Random random = new System.Random();

			int count = array.Count;

			// 从末尾开始，逐一向前交换呀
			while (count > 1) {
				count--;

				// 生成 [0, count] 之间的一个随机索呀
				int randomIndex = random.Next(count + 1);

				// 交言
				T temp = array[randomIndex];
				array[randomIndex] = array[count];
				array[count] = temp;
			}
		}

		/// <summary>
		/// Sorts a copy and leaves values unchanged. func returns negative, zero or positive as a
		/// Comparison does, and Array.Sort is not stable, so items func calls equal may swap
		/// places.
		/// </summary>
		public static T[] Commpare<T>(T[] values, Func<T, T, int> func) {
			var newValue = new T[values.Length];

			Array.Copy(values, newValue, values.Length);
			Array.Sort(newValue, (t1, t2) => { return func(t1, t2); });

			return newValue;

		}

		public static int BinarySearch<T>(T[] values, Func<T, int> func) {
			// The value searched for is null here and default(T) in the list version, and matching
			// rests on func through SGToolsComparer. values must already be sorted to agree with
			// func. As with Array.BinarySearch, the result is an index when found and negative
			// when not.
			return Array.BinarySearch(values, (object)null, (System.Collections.IComparer)new SGToolsComparer<T>(func));
		}

		public static int BinarySearch<T>(List<T> values, Func<T, int> func) {
			return values.BinarySearch(default(T), new SGToolsComparer<T>(func));
		}

		public static T BinarySearchValue<T>(T[] values, Func<T, int> func) {
			int index = BinarySearch(values, func);

			// Every negative index becomes default(T). A miss and a found element equal to default
			// therefore look the same.
			return index < 0 ? default : values[index];
		}

		public static T BinarySearchValue<T>(List<T> values, Func<T, int> func) {
			int index = BinarySearch(values, func);

			return index < 0 ? default : values[index];
		}

		public static T SafeJsonParse<T>(string json, T defalueValue = default) {

			// Null or empty text, a parse exception, and a parse that yields null all return
			// defalueValue.
			if (string.IsNullOrEmpty(json)) {
				return defalueValue;
			}

			try {

				T value = JsonMapper.ToObject<T>(json);

				defalueValue = value == null ? defalueValue : value;

			} catch (Exception e) {
			}

			return defalueValue;
		}


		//浅拷贝, 默认拷贝基础类型
		public static T MutableCopy<T>(T obj) {
			if (obj == null) {
				return default(T);
			}

			// Copies through a JSON round-trip, so only what JsonMapper writes and reads back
			// survives. If the round-trip fails, the result is default(T), not the original
			// object.
			return SafeJsonParse<T>(JsonMapper.ToJson(obj), default(T));
		}

		public static string ToJson(object obj) {
			return JsonMapper.ToJson(obj);
		}

		public static string ToFormatJson(object obj) {
			return JsonMapper.ToFormatJson(obj, true);
		}

		/// <summary>
		/// 创建bi 或datacenter打点 上报所需数据
		/// </summary>
		public static string[] GetObjMessageList(object obj) {
			if (obj == null) {
				return new string[] { };
			}

			// A JsonData is used as it is, and anything else is serialised and parsed back into
			// JsonData. An array gives one "index : formatted json" line per item, counting from
			// 0. An object gives "key : formatted json" lines, and a scalar gives a single
			// ToString line.
			JsonData jsonData = obj is JsonData ? (JsonData)obj : JsonMapper.ToObject(ToJson(obj));

			List<string> defKeyList = new List<string>();

			if (jsonData.IsArray) {
				int i = 0;
				foreach (var item in jsonData) {
					defKeyList.Add(i++ + " : " + ToFormatJson(item));
				}
			} else if (jsonData.IsObject) {
				foreach (var key in jsonData.Keys) {
					var json = jsonData[key];
					defKeyList.Add(key + " : " + ToFormatJson(json));
				}
			} else {
				defKeyList.Add(jsonData.ToString());
			}

			return defKeyList.ToArray();
		}

        public static string ImageToBase64(string imagePath)
        {
            // Reads the whole file into memory. Errors such as a missing path propagate to the
            // caller.
            byte[] imageArray = System.IO.File.ReadAllBytes(imagePath);
            string base64ImageRepresentation = Convert.ToBase64String(imageArray);
            return base64ImageRepresentation;
        }

        public static string BitmapToBase64(Texture2D texture)
        {
            if (texture == null)
            {
                return null;
            }

            // Encodes a GPU-made copy, so a texture that isn't CPU-readable can still become PNG.
            // A null texture or a zero size returns null. The copy is destroyed in finally whether
            // encoding succeeds or throws.
            Texture2D readableTexture = CreateReadableTextureCopy(texture);
            if (readableTexture == null)
            {
                return null;
            }

            try
            {
                byte[] pngData = readableTexture.EncodeToPNG();
                return Convert.ToBase64String(pngData);
            }
            finally
            {
                UnityEngine.Object.Destroy(readableTexture);
            }
        }

        private static Texture2D CreateReadableTextureCopy(Texture2D source)
        {
            int width = source.width;
            int height = source.height;
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            // Blit draws the source into a temporary sRGB RenderTexture. Making it active lets
            // ReadPixels copy it into a new RGBA32 texture.
            RenderTexture rt = RenderTexture.GetTemporary(
                width,
                height,
                0,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.sRGB);
            RenderTexture previousActive = RenderTexture.active;
            try
            {
                Graphics.Blit(source, rt);
                RenderTexture.active = rt;
                Texture2D readableTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
                readableTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                // Apply(false, false) uploads the pixels without mipmaps and keeps the copy
                // readable, which EncodeToPNG needs.
                readableTexture.Apply(false, false);
                return readableTexture;
            }
            finally
            {
                // Restores the previously active target and releases the temporary texture even if
                // reading throws, so later rendering doesn't stay pointed at rt.
                RenderTexture.active = previousActive;
                RenderTexture.ReleaseTemporary(rt);
            }
        }

        public static SGPromise<string> ImageUrlToBase64(string imageUrl)
        {
            // Returns a promise whose value is the Base64 text of the bytes fetched from imageUrl.
            return SGHttp.Get_Promise<byte[]>(new SGHttpRequest<byte[]>.Builder().Url(imageUrl).Build()).Then<string>((imageBytes) =>
            {
                return Convert.ToBase64String(imageBytes);
            }, true);
        }
    }
}
