/*
 * The time trial menu, whose buttons open other menus or start a race. Starting a race animates
 * the menu out, then runs a scene transition into the time trial, and may request an interstitial
 * ad based on a remote setting.
 */
using UnityEngine;

public class TimeTrialMenuController : BaseMenuController
{
	public void OnEnable()
	{
	}
	public override void OnBackButton()
	{
		MenuStateController.Instance.OpenMenu(MenuState.SINGLE);
	}

	public void OnGarageButton()
	{
		MenuStateController.Instance.OpenMenu(MenuState.GARAGE);
	}

	public void OnTrackButton()
	{
		MenuStateController.Instance.OpenMenu(MenuState.TRACK_SELECT);
	}

	public void OnStartRaceButton()
	{
		// The out animation and the ad request run side by side; the race loads only when the
		// animation finishes.
		AnimateOut(()=>LoadRace());

        //是否在进游戏的时候拉插屏
        bool isEnabled = PriviFenSDKUtils.Instance.isRequestInterstitalBeforeRace();
        Debug.Log("devlog : 云端下发 是否在进游戏的时候拉插屏 " + isEnabled);
        // An ad is requested only when the setting is on and none is already loaded.
        if(isEnabled && !MyAdManager.Instance.nativeInterstitialIsLoaded())
        {
            MyAdManager.Instance.RequestNativeInterstitial();
        }
	}

	public void OnLeaderboardButton()
	{
		MenuStateController.Instance.OpenMenu(MenuState.LEADERBOARDS);
	}

	public void LoadRace()
	{
		SceneTransitionController.Instance.SceneTransitionIn(()=>GameManager.TimeTrial());
	}


	public void FakeTimeTrial()
	{
		// Uses the same transition as LoadRace but starts GameManager.FakeTimeTrial.
		SceneTransitionController.Instance.SceneTransitionIn (() => GameManager.FakeTimeTrial ());
	}

	public new void Update()
	{
		base.Update();
	}
}
