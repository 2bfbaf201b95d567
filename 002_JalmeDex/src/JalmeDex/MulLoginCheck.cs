/*
 * Detects that the file it writes under persistentDataPath was rewritten by something else, such
 * as another instance running this code. On start it writes a fresh GUID to that file, and each
 * time the app resumes it reads the file back. If the content differs from its own GUID, a message
 * box is shown and either button quits. Init creates the single hidden host object, which survives
 * scene loads; later calls do nothing.
 */
using System;
using UnityEngine;
using System.IO;
using System.Text;
using CommonCode;

namespace JalmeDex
{
    [AddComponentMenu("")]
    public class MulLoginCheck : MonoBehaviour
    {
        static bool _inited = false;
        public static void Init()
        {
            if(_inited)
            {
                return;
            }
            _inited = true;
            GameObject go = new GameObject();
            go.AddComponent<MulLoginCheck>();
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
        }

        string _flag = null;
        void Start()
        {
            WriteLoginFlag();
        }

        void WriteLoginFlag()
        {
            _flag = System.Guid.NewGuid().ToString();
            WriteFile(_flag);
        }

        private void OnApplicationPause(bool pause)
        {
            // A missing or unreadable file, or a flag not yet written, counts as a match, and the
            // app does not exit.
            if(!pause)
            {
                var str = ReadFile();
                if(str != null && _flag != null)
                {
                    if(!str.Equals(_flag))
                    {
                        Exit();
                    }
                }

            }
        }

        void Exit()
        {         
            Game_ExFunc.popMsgBox("error", "tip_net_loginAgain", "yes", true, () =>
            {
                Application.Quit();
            }, () =>
            {
                Application.Quit();
            });
        }

		const string fileName = "mulLogin.txt";


		/// <summary>
		/// FileMode.Create truncates older content, so the file holds only the newest GUID; any
		/// error is logged and swallowed.
		/// </summary>
		static void WriteFile(string str)
        {
            FileStream stream = null;
            try
            {
				byte[] bytes = Encoding.UTF8.GetBytes(str);
				var path = Application.persistentDataPath;
				string localPath = path + "/" + fileName;
				string dirName = Path.GetDirectoryName(localPath);
				if (!Directory.Exists(dirName))
				{
					Directory.CreateDirectory(dirName);
				}

				stream = new FileStream(localPath, FileMode.Create);

				stream.Write(bytes, 0, bytes.Length);
				stream.Close();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                if(stream != null)
                {
					stream.Close();
				}
				
			}
			
		}
		/// <summary>
		/// Returns null when the file is missing or reading fails, and the resume check treats null
		/// as no conflict.
		/// </summary>
		static string ReadFile()
		{
			string str = null;
			try
            {
				var path = Application.persistentDataPath;
				string localPath = path + "/" + fileName;
				if (!File.Exists(localPath))
				{
					return null;
				}
				FileStream fs = new FileStream(localPath, FileMode.Open);
				byte[] bytes = new byte[fs.Length];
				fs.Read(bytes, 0, bytes.Length);
				fs.Close();
				return Encoding.UTF8.GetString(bytes);
			}
			catch(Exception e)
            {
				Debug.Log("读取文件出错:" + fileName);
				Debug.LogException(e);
            }
			return str;
		}
		
	}
}
