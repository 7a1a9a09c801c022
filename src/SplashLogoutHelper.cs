using UnityEngine;

/// <summary>
/// The splash screen's logout panel: shows which account the player is logged in with.
/// </summary>
public class SplashLogoutHelper : MonoBehaviour
{
    public GameObject facebookAccount;
    public GameObject googleAccount;

    public void OnFacebookLogin()
    {
        facebookAccount.SetActive(true);
        googleAccount.SetActive(false);
    }

    public void OnGoogleLogin()
    {
        facebookAccount.SetActive(false);
        googleAccount.SetActive(true);
    }
}
