/*
 * Wraps a list of user info entries, parsed from JSON by GetList.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class AccountUsersEntity
	{
		public List<UserInfoEntity> list;
	}
}
