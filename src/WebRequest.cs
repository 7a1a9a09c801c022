/*
 * Base class for HTTP requests whose transport a subclass supplies through Request and the
 * abstract Get methods. The constructor stores the URL, body and callback, and it adds the backend
 * login header and a default JSON content type. Callers may then add headers and call Compress
 * before StartRequest. StartRequest records the start time and runs Request. Its completion
 * handler copies the response data, headers and status from the subclass, gunzips the body when
 * the response says gzip, and then calls the given callback.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using UnityEngine;
using System.Text;
using UnityEngine.Networking;


public abstract class WebRequest
{
    /// <summary>
    /// The limit in seconds used by HasTimedout; the class only reports a timeout and stops
    /// nothing.
    /// </summary>
    const int TimeoutSeconds = 25;

    public string Url { get; protected set; }
    public byte[] PostData { get; protected set; }
    public Dictionary<string, string> Headers { get; protected set; }
    public float Delay { get; protected set; }
    public float StartTime { get; protected set; }
    public bool Success { get; protected set; }
    public bool IsRunning { get; protected set; }
    public bool IsDone { get; protected set; }
    public int HttpStatus { get; protected set; }
    public byte[] ResponseBytes { get; protected set; }
    public Dictionary<string, string> ResponseHeaders { get; protected set; }
    public string ErrorMessage { get; protected set; }
    public Action<WebRequest> Callback { get; protected set; }
    public string Token { get; protected set; }
    /// <summary>
    /// Seconds since StartTime on the realtime clock. Before StartRequest, StartTime is 0, so this
    /// is the time since startup.
    /// </summary>
    public float Duration
    {
        get
        {
            return Time.realtimeSinceStartup - this.StartTime;
        }
    }
    public bool HasTimedout
    {
        get
        {
            // For example, this is true once 25.1 s have passed since the start.
            return this.Duration > TimeoutSeconds;
        }
    }

    public string ResponseText
    {
        get
        {
            // Returns null when there is no body or when the body cannot be decoded.
            if (ResponseBytes != null)
            {
                try
                {
                    return System.Text.Encoding.UTF8.GetString(ResponseBytes);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Response text error: " + ex.Message);
                    return null;
                }
            }
            return null;
        }
    }
    public Texture2D ResponseTexture
    {
        get
        {
            // Each read builds a new texture. LoadImage resizes the 1x1 placeholder to the size of
            // the decoded image.
            var tex = new Texture2D(1, 1);
            tex.LoadImage(ResponseBytes);
            return tex;
        }
    }

    /// <summary>
    /// Existing keys are overwritten, and lookups ignore case, so "Content-Type" replaces
    /// "content-type".
    /// </summary>
    public void AddHeaders(Dictionary<string, string> headers)
    {
        if (headers == null)
        {
            return;
        }
        foreach(var header in headers)
        {
            this.Headers[header.Key] = header.Value;
        }
    }
    public void AddResponseHeaders(Dictionary<string, string> headers)
    {
        if (headers == null)
        {
            return;
        }
        foreach (var header in headers)
        {
            this.ResponseHeaders[header.Key] = header.Value;
        }
    }

    public string PostDataText
    {
        get
        {
            return this.PostData != null ? System.Text.Encoding.UTF8.GetString(this.PostData) : String.Empty;
        }
    }

    public WebRequest(string url, byte[] postData, Action<WebRequest> callback)
    {
        this.Url = url;
        this.PostData = postData;
        this.Callback = callback;
        // Both dictionaries ignore case in keys, so header names match however a server or caller
        // spells them.
        this.Headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        this.ResponseHeaders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        // The login JSON is built from the body text. The second argument is true only for URLs
        // containing "/bind" or "/get/accounts".
        this.Headers["login"] = Backend.Instance.GetLoginJson(this.PostDataText, url.Contains("/bind") || url.Contains("/get/accounts")).ToString();
        
        // The dictionary holds only the login header at this point, so this always sets JSON. A
        // form content type must come later through AddHeaders, before Compress.
        if (!Headers.ContainsKey("content-type"))
        {
            this.Headers["content-type"] = "application/json";
        }
        // The token is captured at construction, so a token change after this point does not
        // affect the request.
        Token = Backend.Instance.Token;
    }

    /// <summary>
    /// Only compress if postdata is set (not get request) and content type isnt form
    /// </summary>
    public void Compress() {
        // Replaces PostData with its gzip form, so call it at most once and only after the headers
        // are final. GET requests and multipart bodies are left as they are.
        if (PostData != null )
        {
            // Dont compress form requests since they post already binary pictures.
            if (!Headers.ContainsKey("content-type") || !this.Headers["content-type"].StartsWith("multipart/form-data"))
            {
                this.Headers["content-encoding"] = "gzip";
                this.PostData = Utils.CompressGzip(PostData);
            }
        }
    }
    
    public void DeCompress()
    {
        // Only the exact value "gzip" triggers decompression. If it fails, the raw bytes are kept.
        if (ResponseHeaders.ContainsKey("content-encoding") && this.ResponseHeaders["content-encoding"] == "gzip")
        {
            try
            {
                Debug.Log("Decompressing gzip!");
                this.ResponseBytes = Utils.DeCompressGzip(this.ResponseBytes);
            }
            catch (Exception ex)
            {
                Debug.Log("Gzip failed decompress failed. fallback to raw data. error: " + ex.Message);
            }
        }
    }
    
    protected abstract void Request(Action callback);
    protected abstract bool GetSuccess();
    protected abstract int GetHttpStatus();
    protected abstract byte[] GetResponseBytes();
    protected abstract Dictionary<string, string> GetResponseHeaders();
    protected abstract string GetErrorMessage();

    
    public void StartRequest(Action callback)
    {
        this.IsDone = false;
        this.IsRunning = true;
        this.StartTime = Time.realtimeSinceStartup;
        
        // These steps must run in order: the bytes and headers have to be in place before
        // DeCompress reads the content-encoding header and replaces the bytes. All fields are set
        // before the callback runs.
        this.Request(() =>
        {
            this.IsDone = true;
            this.IsRunning = false;
            this.Delay = this.Duration;
            this.ResponseBytes = GetResponseBytes();
            this.AddResponseHeaders(GetResponseHeaders());

            this.DeCompress();

            this.Success = GetSuccess();            
            this.ErrorMessage = GetErrorMessage();
            this.HttpStatus = GetHttpStatus();
            callback();
        });
        // The log uses a copy without the login header, so the headers that are sent stay
        // unchanged.
        var loggedHeaders = new Dictionary<string, string>(this.Headers, StringComparer.InvariantCultureIgnoreCase);
        loggedHeaders.Remove("login");
        Debug.Log((this.PostData != null ? "POST " : "GET ") + this.Url + "\nHeaders: " + loggedHeaders.ToJson() + "\nByteCount: " + (this.PostData != null ? this.PostData.Length : 0) + "\nContent: " + this.PostDataText);
    }
}
