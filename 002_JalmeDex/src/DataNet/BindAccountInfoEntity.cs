/*
 * Serializable holder for an account name, password and platform string.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class BindAccountInfoEntity
	{
		public string accountName;
		public string password;
		public string platform;
	}
}
