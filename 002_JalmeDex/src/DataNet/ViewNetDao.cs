using UnityEngine;

namespace DataNet
{
	public class ViewNetDao
	{
		const string SEND = "/game/view/send"; 
		/// <summary>
		/// 发送内容
		/// </summary>
		/// <param name="version">Version</param>
		/// <param name="content"> content </param>
		/// <param name="onFinish">On finish the action.</param>
		public static void Send(string version, string content, System.Action<int> onFinish)
		{
			var form = new MyWWWForm();
			form.AddField("version", version);
			form.AddField("content", content);
			// Reply body is dropped; the caller sees only the result code.
			DataNetManager.SendMsg(SEND, form, (result, msg) =>
				{
					if (onFinish != null)
					{
						onFinish(result);
					}
				});
		}
	}
}
