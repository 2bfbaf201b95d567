/*
 * Turns property, skill-property and element-charge keys into display text using inspector-filled
 * key/value tables, on a singleton loaded by name through ResLoader.
 */
using UnityEngine;
using System;
using CommonCode;

//属性解释
public class Vals_PropDesc : MonoBehaviour {
		//取得实体
		private static Vals_PropDesc _buf;
		public static Vals_PropDesc Inst {
			get {
				if (_buf == null) {
					_buf = ResLoader.Load<Vals_PropDesc> ("Vals_PropDesc");
				}
				return _buf;
			}
		}

	    [SerializeField]
		KeyValStr[] _propTypeNames = null;

	    [SerializeField]
		KeyValStr[] _skillPropTypeName = null;
		
		[SerializeField]
		KeyValStr[] _elementChargesName = null;

	    public string getPropTypeName(string key) {
	        var buf = Ex.find(_propTypeNames, (val) => val._key.Equals(key));
	        if (buf != null)
	            return buf._val;
	        return "";
	    }


	    public string[] getSkillPropTypeNames(string key) {
	        // Skill keys are stored with a prefix, so key "atk" is searched as "skill_atk". The
	        // found value goes through local() and is split on '$' into several names.
	        key = string.Format("skill_{0}", key);
	        var buf = Ex.find(_skillPropTypeName, (val) => val._key.Equals(key));
	        if (buf != null)
	            return buf._val.local().Split('$');
	        // A missing skill key throws UnityException, while the other two lookups return an
	        // empty string.
	        throw new UnityException("no skill prop : " + key);
	    }

		public string getElementChargesName(string key){
			var buf = Ex.find(_elementChargesName, (val) => val._key.Equals(key));
	        if (buf != null)
	            return buf._val;

			return "";
		}
	}
