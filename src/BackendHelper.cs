/*
 * Wraps a backend request callback with an optional loading popup. Create builds a fresh helper
 * per request, shows the popup and returns that helper's HandleBackendResponse for the caller to
 * hand to the backend. Because each request has its own instance, a cancel silences only that
 * request. The response then goes to the success or error callback unless the user cancelled
 * first.
 */
using SimpleJson;
using System;
using UnityEngine;

public class BackendHelper
{
    public enum PopupSettings
    {
        NO_POPUP,
        LOADING,
        LOADING_WITH_CANCEL,
    }
    public const string DefaultHeader = "LOADING";
    public const string DefaultContent = "WAITING_FOR_SERVER";
    

    private Action<JsonObject> onComplete;
    private Action<JsonObject> onError;
    /// <summary>
    /// Set when the wait popup closes without the OK button; from then on any response is dropped.
    /// </summary>
    private bool cancelled;

    public void LoadingPopup(PopupSettings settings, Action<JsonObject> onComplete, Action<JsonObject> onError, string header = DefaultHeader, string content = DefaultContent)
    {
        this.onComplete = onComplete;
        this.onError = onError;
        // header and content are localization keys, translated before display; NO_POPUP shows
        // nothing here.
        if (settings == PopupSettings.LOADING || settings == PopupSettings.LOADING_WITH_CANCEL)
            PopupController.Instance.ShowWaitForServer(I2.Loc.ScriptLocalization.Get(header), I2.Loc.ScriptLocalization.Get(content), (okButton) =>
            {
                if (!okButton)
                {
                    cancelled = true;
                    Debug.LogError("Cancel");
                }
            });
        // The cancel button is added only after the wait popup has been shown above.
        if (settings == PopupSettings.LOADING_WITH_CANCEL)
            PopupController.Instance.SetCancelButton(I2.Loc.ScriptLocalization.Get("CANCEL"));
    }

    public void HandleBackendResponse(Backend.JsonResponse response)
    {
        Debug.Log("handle backend response");
        if (!cancelled)
        {
            if (!response.success)
            {
                if (onError != null)
                {
                    onError(response.json);
                }
                else
                {
                    Debug.LogError("Server error");
                    Debug.LogError(response.json.ToString());
                    // Without an error callback, the loading popup is replaced by a generic server
                    // error message.
                    PopupController.Instance.ShowPlainText("Server error", "An error happened while contacting server");
                }
            }
            else
            {
                // Hide is called on success even when NO_POPUP showed nothing.
                PopupController.Instance.Hide();
                onComplete(response.json);
            }
        }
        else
        {
            Debug.LogError("BackendHelper cancelled when received response. Do nothing.");
        }
    }

    public static Action<Backend.JsonResponse> Create(PopupSettings settings, Action<JsonObject> onComplete, string header = DefaultHeader, string content = DefaultContent, Action<JsonObject> onError = null)
    {
        BackendHelper helper = new BackendHelper();
        helper.LoadingPopup(settings, onComplete, onError, header, content);
        return helper.HandleBackendResponse;
    }
}
