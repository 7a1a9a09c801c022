using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Runs the game's HTTP calls on its own object. Request sends a signed, gzipped WebRequest and
/// calls back once, with the answer or, past the request's timeout, without one; AsyncWebRequest
/// is the UnityWebRequest transport under it.
/// </summary>
public class HttpHelper : SingletonMono<HttpHelper>
{
    /// <summary>
    /// The headers are added before Compress, so a multipart content type keeps the body plain.
    /// </summary>
    public void Request(string url, byte[] postData, Dictionary<string, string> headers, Action<WebRequest> callback)
    {
        var request = new WebRequestUnityEx(url, postData, callback);
        request.AddHeaders(headers);
        request.Compress();
        StartCoroutine(Run(request, callback));
    }

    /// <summary>
    /// A reply that comes after the timeout has been reported is dropped.
    /// </summary>
    IEnumerator Run(WebRequest request, Action<WebRequest> callback)
    {
        bool reported = false;
        request.StartRequest(() =>
        {
            if (!reported)
            {
                reported = true;
                callback?.Invoke(request);
            }
        });
        while (!reported)
        {
            if (request.HasTimedout)
            {
                reported = true;
                Debug.LogError("Request timed out: " + request.Url);
                callback?.Invoke(request);
            }
            yield return null;
        }
    }

    /// <summary>
    /// POST when there is a body, else GET; calls back when the request is done, failed or not.
    /// </summary>
    public void AsyncWebRequest(string url, byte[] postData, Dictionary<string, string> headers, Action<UnityWebRequest> callback)
    {
        StartCoroutine(Send(url, postData, headers, callback));
    }

    IEnumerator Send(string url, byte[] postData, Dictionary<string, string> headers, Action<UnityWebRequest> callback)
    {
        var www = new UnityWebRequest(url, postData != null ? "POST" : "GET");
        if (postData != null)
        {
            www.uploadHandler = new UploadHandlerRaw(postData);
        }
        www.downloadHandler = new DownloadHandlerBuffer();
        foreach (var header in headers)
        {
            www.SetRequestHeader(header.Key, header.Value);
        }
        yield return www.SendWebRequest();
        callback(www);
    }
}
