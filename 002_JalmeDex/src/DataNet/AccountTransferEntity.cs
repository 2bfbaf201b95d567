/*
 * Serializable holder with one flag telling whether migration has happened.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class AccountTransferEntity
	{
		public bool migrated;
	}
}
