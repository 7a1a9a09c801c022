/*
 * Supplies WebRequest's transport by passing the URL, body and headers to HttpHelper and keeping
 * the UnityWebRequest it returns. The getters read the error, status, body and headers from that
 * object, so they are only meaningful after Request's callback has stored it.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

public class WebRequestUnityEx : WebRequest
{
    private UnityWebRequest www;

    public WebRequestUnityEx(string url, byte[] postData, Action<WebRequest> callback) : base(url, postData, callback)
    {
        
    }
    
    protected override string GetErrorMessage()
    {
        return this.www.error;
    }

    protected override int GetHttpStatus()
    {
        return (int)this.www.responseCode;
    }

    protected override byte[] GetResponseBytes()
    {
        return this.www.downloadHandler.data;
    }

    protected override Dictionary<string, string> GetResponseHeaders()
    {
        return this.www.GetResponseHeaders();
    }

    protected override bool GetSuccess()
    {
        // Success means the request reported no error text, either null or empty.
        return string.IsNullOrEmpty( this.www.error ); 
    }

    protected override void Request(Action callback)
    {        
        HttpHelper.Instance.AsyncWebRequest(Url, PostData, Headers, (www) =>
        {
            this.www = www;
            callback();
        });
    }
}
