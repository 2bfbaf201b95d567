/*
 * Sends HTTP GET and POST requests through UnityWebRequest and reports completion through
 * callbacks. Each method starts a coroutine on a hidden updater object that survives scene loads.
 * It returns the request at once, before the request has finished.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;
using UnityEngine;

namespace CommonCode {

public static class NetHttp {

    //成功失败回调 放这里
    public static UnityWebRequest getSend(string url, Action<UnityWebRequest> okFunc = null, Action<UnityWebRequest> errorFunc = null) {
        UnityWebRequest webReq = UnityWebRequest.Get(url);
        // The returned request is disposed once the coroutine ends, so response data should be
        // read inside the callbacks.
        Updater.StartCoroutine(coSend(webReq, okFunc, errorFunc));

        return webReq;
    }

    public static UnityWebRequest postSend(string url, WWWForm data, Action<UnityWebRequest> okFunc = null, Action<UnityWebRequest> errorFunc = null) {
        UnityWebRequest webReq = UnityWebRequest.Post(url, data);
        Updater.StartCoroutine(coSend(webReq, okFunc, errorFunc));

        return webReq;
    }

    public static UnityWebRequest postSend(string url, string data, Action<UnityWebRequest> okFunc = null, Action<UnityWebRequest> errorFunc = null) {
        // PostWwwForm sends the string as the body unchanged, so it must already be form-encoded.
        UnityWebRequest webReq = UnityWebRequest.PostWwwForm(url, data);
        Updater.StartCoroutine(coSend(webReq, okFunc, errorFunc));

        return webReq;
    }

    public static UnityWebRequest postSend(string url, Dictionary<string, string> data, Action<UnityWebRequest> okFunc = null, Action<UnityWebRequest> errorFunc = null) {
        UnityWebRequest webReq = UnityWebRequest.Post(url, data);
        Updater.StartCoroutine(coSend(webReq, okFunc, errorFunc));

        return webReq;
    }

    /// <summary>
    /// Only network-level failures go to errorFunc; an HTTP error status such as 404 still reaches
    /// okFunc.
    /// </summary>
    private static IEnumerator coSend(UnityWebRequest webReq, Action<UnityWebRequest> okFunc, Action<UnityWebRequest> errorFunc) {
        // The using block disposes the request after whichever callback runs, including on the
        // early yield break.
        using (webReq) {
            yield return webReq.Send();

            if (webReq.isNetworkError)
            {
                if (errorFunc != null)
                    errorFunc(webReq);
                yield break;
            }

            if (okFunc != null)
                okFunc(webReq);
        }
    }

    private static NetHttpUpdater _updater;
    private static NetHttpUpdater Updater {
        get {
            if (_updater == null) {
                GameObject updateObj = new GameObject("NetHttpUpdater");
                _updater = updateObj.AddComponent<NetHttpUpdater>();

                // Kept across scene loads so that a scene change does not stop requests in flight.
                UnityEngine.Object.DontDestroyOnLoad(updateObj);
            }

            return _updater;
        }
    }
}

class NetHttpUpdater : MonoBehaviour { }

}
