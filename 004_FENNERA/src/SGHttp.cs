/*
 * Sends HTTP requests through UnityWebRequest and exposes them as SGPromise results. Get, Post and
 * Put build the request from an SGHttpRequest on the main thread, run it as a coroutine on the
 * persistent SGHttp component, race it against an SGTimer timeout, and then map the finished
 * request to a typed result. There are two mappers. The default one treats a result header or
 * status 211 as a server error. The other reports HTTP failures with the status code and, for
 * status 500, a parsed error body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using FENNERA.Extension;
using FENNERA.LitJson;
using UnityEngine.Scripting;

namespace FENNERA
{
    [Preserve]
    class SGHttpError
    {
        /// <summary>
        /// Fields mapped from a JSON error body when NormalRespone sees status 500.
        /// </summary>
        [Preserve]public int code;
        [Preserve]public string message;
    }
    
    public class SGHttp : SGDDOLSingleton<SGHttp>
    {
        private static readonly string TAG = "SGHttp";

        internal void StartServer(UnityWebRequest webRequest, Action OnFinish)
        {
            StartCoroutine(RequestServer(webRequest, OnFinish));
        }
        
        IEnumerator RequestServer(UnityWebRequest webRequest, Action OnFinish)
        {
            yield return webRequest.SendWebRequest();
            // OnFinish runs after the request completes, whatever its outcome; the response
            // mappers then sort out success and failure.
            OnFinish.Invoke();
        }

        private static SGPromise<R> ShimmerRespone<R>(UnityWebRequest webRequest)
        {
            SGPromise<R> promise = new SGPromise<R>();
            var resultString = webRequest.GetResponseHeader("X-Request-Result")
                ?? webRequest.GetResponseHeader("x-request-result");
            // A header value of "1" or status 211 marks a server-reported error even when the
            // transport succeeded; it is checked first, so a 211 response never resolves.
            if (resultString == "1" || webRequest.responseCode == 211)
            {
                var errString = webRequest.downloadHandler.text;
                SGLog.Warning(TAG, "respone err:" + errString);
                promise.reject(new SGException("1003", errString ?? ""));
            }
            else if (webRequest.result == UnityWebRequest.Result.Success)
            {
                // R picks the payload: string gets the raw text, byte[] gets the raw bytes, and
                // any other type is parsed from the body with JsonMapper.
                var type = typeof(R);
                if (type == typeof(string))
                {
                    object d = webRequest.downloadHandler.text;
                    promise.resolve((R)d);
                }else if (type == typeof(byte[]))
                {
                    object d = webRequest.downloadHandler.data;
                    promise.resolve((R)d);
                }
                else
                {
                    var d = webRequest.downloadHandler.text;
                    promise.resolve(JsonMapper.ToObject<R>(d));
                }
            }
            else
            {
                var errString = webRequest.error;
                var httpCode = webRequest.responseCode.ToString();
                // For example, a 404 gives code "1002" with the message "netCode:404 err:"
                // followed by Unity's error text.
                var errorMessage = $"netCode:{httpCode} err:{errString}";
                SGLog.Warning(TAG, "http err:" + errorMessage);
                promise.reject(new SGException("1002", errorMessage));
            }
            return promise;
        }
        
        private static SGPromise<R> NormalRespone<R>(UnityWebRequest webRequest)
        {
            SGPromise<R> promise = new SGPromise<R>();
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                var type = typeof(R);
                if (type == typeof(string))
                {
                    object d = webRequest.downloadHandler.text;
                    promise.resolve((R)d);
                }else if (type == typeof(byte[]))
                {
                    object d = webRequest.downloadHandler.data;
                    promise.resolve((R)d);
                }
                else
                {
                    var d = webRequest.downloadHandler.text;
                    promise.resolve(JsonMapper.ToObject<R>(d));
                }
               
            }
            else
            {
                // The body text is preferred as the message; webRequest.error is used only when
                // IsNull() holds for the body.
                var errString = webRequest.downloadHandler.text;
                if (errString.IsNull()) {
                    errString = webRequest.error;
                }

                var httpCode = webRequest.responseCode.ToString();
                // For status 500 the body is first read as SGHttpError JSON so the server's own
                // code and message are used; a body that fails to parse is ignored.
                if (httpCode == "500") {
                    try {
                        var errorObject = JsonMapper.ToObject<SGHttpError>(errString);
                        promise.reject(new SGException(errorObject.code, errorObject.message));
                    } catch (Exception) {
                        
                    }
                }
                
                // Here the code is the HTTP status as text, e.g. "404".
                promise.reject(new SGException(httpCode, errString));
            }
            return promise;
        }

        /// <summary>
        /// Resolves with the finished request, or rejects with "1002" network timeout when the
        /// SGTimer delay elapses first; finishing cancels the timer.
        /// </summary>
        private static SGPromise<UnityWebRequest> WebRequestPromise(UnityWebRequest webRequest, int timeout)
        {
            return new SGPromise<UnityWebRequest>((resolve, reject) => {
                var id = SGTimer.SetTimeout(() => {
                    reject(new SGException("1002", "network timeout"));
                }, timeout);
                SGHttp.Instance.StartServer(webRequest,() => {
                    SGTimer.ClearTimer(id);
                    resolve(webRequest);
                });
            });
        }

        private static SGPromise<R> SendRequest<R>(SGHttpRequest<R> request, string method, bool isShimmer = true)
        {
            // Only absolute URIs are accepted; a relative or malformed one rejects with the
            // default code 1001 and "Create uri fail".
            if (Uri.TryCreate(request.uri, UriKind.Absolute, out var uri))
            {
                // UnityWebRequest must be created on Unity's main thread. Off it, the call is
                // deferred through a resolved promise, and SendRequest runs again in the
                // continuation, where the thread check repeats.
                if(SGThread.IsMainThread){
                    var webRequest = new UnityWebRequest(uri, method);
                    request.RequestSetting(webRequest);
                    return isShimmer 
                        ? WebRequestPromise(webRequest, request.timeout).Then(ShimmerRespone<R>) 
                        : WebRequestPromise(webRequest, request.timeout).Then(NormalRespone<R>);
                }
                else
                {
                    return SGPromise<SGHttpRequest<R>>.Resolve(request).Then((res) => SendRequest(res, method, isShimmer));
                }
            }
            else
            {
                return SGPromise<R>.Reject(new SGException("Create uri fail"));
            }
        }
        
        /// <summary>
        /// isShimmer defaults to true, so the overloads without the flag use ShimmerRespone.
        /// </summary>
        public static SGPromise<R> Get_Promise<R>(SGHttpRequest<R> request)
        {
            return SendRequest(request, UnityWebRequest.kHttpVerbGET);
        }

        public static SGPromise<R> Get_Promise<R>(SGHttpRequest<R> request, bool isShimmer)
        {
            return SendRequest(request, UnityWebRequest.kHttpVerbGET, isShimmer);
        }
        
        public static SGPromise<R> Post_Promise<R>(SGHttpRequest<R> request)
        {
            return SendRequest(request, UnityWebRequest.kHttpVerbPOST);
        }
        
        public static SGPromise<R> Post_Promise<R>(SGHttpRequest<R> request, bool isShimmer)
        {
            return SendRequest(request, UnityWebRequest.kHttpVerbPOST, isShimmer);
        }
        
        public static SGPromise<R> Put_Promise<R>(SGHttpRequest<R> request)
        {
            return SendRequest(request, UnityWebRequest.kHttpVerbPUT);
        }

        public static SGPromise<R> Put_Promise<R>(SGHttpRequest<R> request, bool isShimmer)
        {
            return SendRequest(request, UnityWebRequest.kHttpVerbPUT, isShimmer);
        }
    }
}
