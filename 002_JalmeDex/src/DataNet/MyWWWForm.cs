/*
 * Wraps UnityEngine.WWWForm so string fields are sent as UTF-8, and exposes the form's urlencoded
 * bytes, which DoAccess encodes before sending.
 */
using UnityEngine;
using System.Text;

namespace DataNet
{
    public class MyWWWForm
    {
        public void AddField(string field, string value)
        {
            _wf.AddField(field, value,Encoding.UTF8);
        }
        public void AddField(string field, int value)
        {
            _wf.AddField(field, value);
        }
        public byte[] data { get { return _wf.data; } }
        WWWForm _wf = new WWWForm();
    }
}
