/*
 * Button handlers for the login popup. The Facebook and Google buttons both go through
 * OnLoginButton, and a failed login sends the race rewards controller back to the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoginPopupHelper : MonoBehaviour {
	public TextMeshProUGUI text;
	public Image SocialLogin;

	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void OnFacebookButton(){
        OnLoginButton(AccountHelper.LoginType.FACEBOOK);
	}

	public void OnGoogleButton(){
        // The Google button passes the SOCIAL login type.
        OnLoginButton(AccountHelper.LoginType.SOCIAL);
	}

    public void OnLoginButton(AccountHelper.LoginType type){
        AccountHelper.OnLoginButton(type, delegate (bool success) {
            if (!success) {
                RaceRewardsController.Instance.BackToMenu ();
            }
        });
    }

	public void OnCancelButton(){
		PopupController.Instance.OnNoButton();
	}
}
