/*
 * Serializable record pairing a suit skin ID with two language keys.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	[System.Serializable]
	public class SuitSkinLangData
	{
		public string _suitSkinID;
		public string	_normalLangID;
		public string	_highLangID;
	}
}
