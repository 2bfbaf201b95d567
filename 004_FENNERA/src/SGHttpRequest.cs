/*
 * Describes one HTTP request whose response is mapped to type R. It is assembled through the
 * nested Builder and applied to a UnityWebRequest by RequestSetting. The builder writes straight
 * into a single request object, so Build returns that same instance and any later builder call
 * still changes it. RequestSetting sets headers, then the upload body, then the download handler.
 * Because the upload step runs after the caller's headers, each body type overwrites Content-Type.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using FENNERA.Executor;

namespace FENNERA
{
    class XDeviceDetails
    {
        public string UniqueID;
    }
    
    public sealed class SGHttpRequest<R>
    {
        public sealed class Builder
        {
            SGHttpRequest<R> request;
            
            public Builder()
            {
                request = new SGHttpRequest<R>();
            }

            public SGHttpRequest<R>.Builder Url(string url)
            {
                // A null URL is stored as an empty string, which SGHttp then rejects as not an
                // absolute URI.
                request._url = url ?? "";
                return this;
            }

            public SGHttpRequest<R>.Builder AddParam(string key, string value)
            {
                // An existing key is overwritten, so each query parameter name appears once.
                request._paramDic[key] = value;
                return this;
            }
            
            public SGHttpRequest<R>.Builder AddParams(Dictionary<string, string> paramDic)
            {
                // Null or empty dictionaries are ignored; entries overwrite existing keys one by
                // one.
                if (paramDic != null && paramDic.Count > 0)
                {
                    foreach (var item in paramDic)
                    {
                        request._paramDic[item.Key] = item.Value;
                    }
                }
                return this;
            }

            public SGHttpRequest<R>.Builder RemoveParam(string key)
            {
                request._paramDic.Remove(key);
                return this;
            }
            
            public SGHttpRequest<R>.Builder AddHeader(string key, string value)
            {
                request._headerDic[key] = value;
                return this;
            }
            
            public SGHttpRequest<R>.Builder AddHeaders(Dictionary<string, string> headerDic)
            {
                if (headerDic != null && headerDic.Count > 0)
                {
                    foreach (var item in headerDic)
                    {
                        request._headerDic[item.Key] = item.Value;
                    }
                }
                return this;
            }
            
            public SGHttpRequest<R>.Builder RemoveHeader(string key)
            {
                request._headerDic.Remove(key);
                return this;
            }

            public SGHttpRequest<R>.Builder Timeout(int timeout)
            {
                request._timeout = timeout;
                return this;
            }
            
            public SGHttpRequest<R>.Builder Body(string str, bool authorization = false)
            {
                // Only a string body can carry the signed Authorization header; the body is stored
                // as an object, and its runtime type later picks the upload format.
                request._body = str;
                request._authorization = authorization;
                return this;
            }
            
            public SGHttpRequest<R>.Builder Body(byte[] bytes)
            {
                // Replaces any earlier body but leaves the authorization flag as a previous string
                // Body call set it; byte bodies are never signed.
                request._body = bytes;
                return this;
            }
            
            public SGHttpRequest<R>.Builder AddBodyForm(string key, string value)
            {
                // Fields accumulate into the current form; if the body was a string or bytes, a
                // new form replaces it.
                WWWForm form = request._body is WWWForm curForm ? curForm : new WWWForm();
                form.AddField(key, value, Encoding.UTF8);
                request._body = form;
                return this;
            }
            
            public SGHttpRequest<R>.Builder AddBodyForm(string key, int value)
            {
                WWWForm form = request._body is WWWForm curForm ? curForm : new WWWForm();
                form.AddField(key, value);
                request._body = form;
                return this;
            }
            
            public SGHttpRequest<R>.Builder AddBodyForm(string key, byte[] value)
            {
                WWWForm form = request._body is WWWForm curForm ? curForm : new WWWForm();
                // Adding binary data makes the form multipart, and the Content-Type the form
                // reports changes to match.
                form.AddBinaryData(key, value);
                request._body = form;
                return this;
            }

            public SGHttpRequest<R> Build()
            {
                return request;
            }
        }
        
        private string _url;
        /// <summary>
        /// Default timeout of 20000, handed as the delay to SGTimer.SetTimeout when the request is
        /// sent.
        /// </summary>
        private int _timeout = 20 * 1000;
        private Dictionary<string, string> _paramDic;
        private Dictionary<string, string> _headerDic;
        /// <summary>
        /// Holds a string, byte[] or WWWForm; RequestUploadSetting ignores any other type and sends
        /// no body.
        /// </summary>
        private object _body;
        private bool _authorization;
        
        private SGHttpRequest()
        {
            _url = "";
            _paramDic = new Dictionary<string, string>();
            _headerDic = new Dictionary<string, string>();
        }

        public string uri
        {
            get
            {
                // Keys and values are percent-escaped and joined in the dictionary's enumeration
                // order, with null values sent as empty. For example, URL "base" with a=1 and b="x
                // y" gives "base?a=1&b=x%20y".
                if (_paramDic.Count > 0)
                {
                    var items = new List<string>();
                    foreach (var pair in _paramDic)
                    {
                        string encodedKey = System.Uri.EscapeDataString(pair.Key ?? "");
                        string encodedValue = System.Uri.EscapeDataString(pair.Value ?? "");
                        items.Add($"{encodedKey}={encodedValue}");
                    }
                    return $"{_url}?{string.Join("&", items)}";
                }
                else
                {
                    return _url;
                }
            }
        }

        private Dictionary<string, string>.Enumerator headerEnumerator => _headerDic.GetEnumerator();

        public int timeout => _timeout;

        public void RequestSetting(UnityWebRequest webRequest)
        {
            RequestHeaderSetting(webRequest);
            RequestUploadSetting(webRequest);
            RequestDownloadSetting(webRequest);
        }
        
        private static string xDeviceDetails;
        private static string XDeviceDetails
        {
            get
            {
                // The JSON holding CustomUniqueID is built once and cached; statics in a generic
                // class are separate for each R, so each response type builds its own copy.
                if(string.IsNullOrEmpty(xDeviceDetails))
                {
                    var xDevice = new XDeviceDetails();
                    xDevice.UniqueID = SystemExecutor.CustomUniqueID;
                    xDeviceDetails = SGTools.ToJson(xDevice);
                }
                return xDeviceDetails;
            }
        }
        
        private void RequestHeaderSetting(UnityWebRequest webRequest)
        {
            // These four headers go on every request; caller headers are applied after them.
            webRequest.SetRequestHeader("X-App-Id", SettingExecutor.AppId);
            webRequest.SetRequestHeader("X-SDK-Version",SettingExecutor.ServiceVersion);
            webRequest.SetRequestHeader("X-Device-Details",XDeviceDetails); 
            webRequest.SetRequestHeader("X-App-Version", SystemExecutor.AppVersion);

            var dicEnumerator = headerEnumerator;
            while (dicEnumerator.MoveNext())
            {
                webRequest.SetRequestHeader(dicEnumerator.Current.Key, dicEnumerator.Current.Value);
            }
        }

        private void RequestUploadSetting(UnityWebRequest webRequest)
        {
            // Without a body, no upload handler or Content-Type is set.
            if (_body == null)
            {
                return;
            }
            if (_body is byte[] bytes)
            {
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.SetRequestHeader("Content-Type", "application/octet-stream");
            }
            else if (_body is string str)
            {
                
                // The string is sent as UTF-8 bytes with a JSON content type, whatever its actual
                // contents.
                byte[] body = Encoding.UTF8.GetBytes(str);
                webRequest.uploadHandler = new UploadHandlerRaw(body);
                webRequest.SetRequestHeader("Content-Type", "application/json;charset=utf-8");
                
                if (_authorization)
                {
                    var appId = SettingExecutor.AppId;
                    var timestamp = SGTools.GetTimeSeconds().ToString() ?? "";
                    var noce = SGTools.GetRandomInt(0, int.MaxValue-1).ToString() ?? "";
                    // The signature is Base64 of HMAC-SHA256, keyed with AppSecret, over the path
                    // (without query), timestamp, nonce and body joined with no separators. For
                    // example, path "/a", timestamp 100, nonce 7 and body "{}" sign "/a1007{}".
                    var sign = SecurityUtil.ToBase64(SecurityUtil.ComputeHMACSHA256($"{webRequest.uri.AbsolutePath}{timestamp}{noce}{str}", SettingExecutor.AppSecret));
                    string authorization = $"organization_id=\"10000000000\",appid=\"{appId}\",nonce=\"{noce}\",timestamp=\"{timestamp}\",signature=\"{sign}\"";
                    webRequest.SetRequestHeader("Authorization", authorization);
                }
            }
            else if (_body is WWWForm wWWForm)
            {
                // The form is sent as raw data with the content type the form reports, replacing
                // any Content-Type set by the caller.
                webRequest.uploadHandler = new UploadHandlerRaw(wWWForm.data);
                webRequest.SetRequestHeader("Content-Type", wWWForm.headers["Content-Type"]);
            }
        }
        
        private void RequestDownloadSetting(UnityWebRequest webRequest)
        {
            // Every request gets a buffer so the response mappers can read text or data; the
            // Accept: application/json header is added only when R is string.
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            
            if (typeof(R) == typeof(string))
            {
                webRequest.SetRequestHeader("Accept", "application/json");
            }
        }
    }
}
