/*
 * Plain container holding an array of JSON strings, with an empty constructor.
 */
using UnityEngine;

namespace JalmeDex
{
		public class JsonPack
		{
		public string[] _JsonStrs;
		public JsonPack()
		{
		}
	}
}
