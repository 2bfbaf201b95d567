/*
 * Holds a lazily loaded singleton, cached after ResLoader.Load by name, and a shared static
 * hashtable. checkIsItemSec reports whether a resource name appears in _EncodeItems.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using CommonCode;

//通用类的一些临时变量
public class Vals_Normal : MonoBehaviour {
		//取得实体
		private static Vals_Normal _buf;
		public static Vals_Normal Inst {
			get {
				if (_buf == null) {
					_buf = ResLoader.Load<Vals_Normal> ("Vals_Normal");
				}
				return _buf;
			}
		}

		public static Hashtable RtRef = new Hashtable (32);

	    [Header("———数据处理———")]
	    [SerializeField] public CommonCode.RefGameObject[] _EncodeItems = null;

		public bool checkIsItemSec(string name){
			foreach(var item in _EncodeItems){
				// Equals on strings is ordinal and case-sensitive. A name that matches no entry
				// gives false.
				if(item.rResName.Equals(name))
					return true;
			}
			return false;
		}
	}
