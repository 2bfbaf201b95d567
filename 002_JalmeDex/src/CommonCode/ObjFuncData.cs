/*
 * Small serializable data types. `KeyVal<T>` pairs a string key with a value, and each subclass
 * fixes one value type as a distinct named class. `CustomAtbData` attaches an arbitrary argument
 * list to methods or fields.
 */
using System;
using UnityEngine;

namespace CommonCode {
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field)]
	public class CustomAtbData : Attribute {
		public object[] _data = new object[0];
		public CustomAtbData(params object[] data) {
			// Calling with no arguments gives an empty array, as in `_null`.
			_data = data;
		}
		/// <summary>
		/// A shared empty instance returned instead of null.
		/// </summary>
		public static CustomAtbData _null = new CustomAtbData();
	}

	[Serializable]
	public class KeyVal<T> {
		public string _key;
		public T _val;
	}

	[Serializable]
	public class KeyValI : KeyVal<int> {
	}

	[Serializable]
	public class KeyValF : KeyVal<float> {
	}

	[Serializable]
	public class KeyValBool : KeyVal<bool> {
	}

	[Serializable]
	public class KeyValStr : KeyVal<string> {
	}

	[Serializable]
	public class KeyValSpr : KeyVal<Sprite> {
	}

	[Serializable]
	public class KeyValColor : KeyVal<Color> {
	}

	[Serializable]
	public class KeyValObj : KeyVal<RefGameObject> {
	}
}
