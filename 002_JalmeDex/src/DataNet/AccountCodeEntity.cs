/*
 * Holds a single account bind code string as plain data.
 */
using UnityEngine;

namespace DataNet
{
	public class AccountCodeEntity
	{
		public string accountBindCode;
	}
}
