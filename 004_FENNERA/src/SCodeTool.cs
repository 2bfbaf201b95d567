/*
 * Computes and caches a build check code: on Android the library lookup result from CheckFileUtil,
 * and elsewhere IosCrc's version hash. It also offers an uppercase MD5 hex helper and two key-name
 * constants.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace FENNERA {
	public class SCodeTool {
		public const string CRC_CODE_KEY = "_CRC_CODE";
		public const string SG_CODE_KEY = "_SG_CODE";

		public static string MD5Encrypt32(string password) {
			string cl = password;
			string pwd = "";
			byte[] bytes = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(cl));

			for (int i = 0; i < bytes.Length; i++) {
				pwd = pwd + bytes[i].ToString("X2");
			}

			return pwd;
		}


		private static string _crcCode;

		public static string crcCode {
			get {
				// The code is computed only on the first read, and a null result is stored as an
				// empty string. Empty isn't null, so the lookup never runs again, even after a
				// failed Android call returned "".
				if (_crcCode == null) {
					if (Application.platform == RuntimePlatform.Android) {
						_crcCode = CheckFileUtil.Readil2cpp();
					} else {
						_crcCode = IosCrc.v();
					}
				}
				if (_crcCode == null) _crcCode = "";
				return _crcCode;
			}
		}


	}


}
