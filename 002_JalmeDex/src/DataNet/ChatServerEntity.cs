/*
 * Serializable pairing of an address string with an integer port for a chat server.
 */
using UnityEngine;

namespace DataNet
{
	[System.Serializable]
	public class ChatServerEntity
	{
		public string address;
		public int port;
	}
}
