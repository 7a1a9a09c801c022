/*
 * A toast shown through the sub-menu controller that closes itself after a set time. Init sets the
 * text colour, message and duration. A coroutine closes it on time, and Update counts down a
 * backup deadline half a second later in case the coroutine has not done so. Closing reports true
 * to the callback and asks SubMenuStateController to close the TOAST sub-menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
public enum ToastColor{
	Red,
	Yellow,
	Green,
	Write,
}

public class ToastController : BaseMenuController
{
	Coroutine _autoClose;
	float _autoCloseTime = 1.5f;
	bool _isOpen = false;
	float _forceCloseTime = 0f;
	Action<bool> _callBack;
	public Color redColor;
	public Color yellowColor;
	public Color greenColor;
	public Color writeColor;

	public Text toastText;

	/// <summary>
	/// Expects args[0] as a ToastColor, args[1] as a string and an optional boxed float duration in
	/// args[2]; any other colour value uses writeColor.
	/// </summary>
	public override void Init(Action<bool> callBack, params object[] args)
	{
		this._callBack = callBack;
		ToastColor toastColor = (ToastColor)args[0];
		if (toastColor == ToastColor.Red) {
			toastText.color = redColor;
		} else if (toastColor == ToastColor.Yellow) {
			toastText.color = yellowColor;
		} else if (toastColor == ToastColor.Green) {
			toastText.color = greenColor;
		} else if (toastColor == ToastColor.Write) {
			toastText.color = writeColor;
		}else{
			toastText.color = writeColor;
		}
		toastText.text = (string)args[1];
		if(args.Length>=3){
			_autoCloseTime = (float)args[2];
		}else{
			_autoCloseTime = 1.5f;
		}
	}

	void OnEnable()
	{
		// A running timer is not restarted, so re-enabling keeps the original deadline.
		if (_autoClose != null) {
			return;
		}
		_autoClose = StartCoroutine(AutoClose());
		_isOpen = true;
		// The backup deadline is half a second past the auto close time, for example 1.5 becomes
		// 2.0 seconds.
		_forceCloseTime = _autoCloseTime + 0.5f;
	}

	void OnDisable()
	{
		// Deactivating stops a pending close timer, so OnEnable starts a new one when the toast
		// shows again.
		_autoClose = null;
	}

	public override void Update ()
	{
		base.Update ();
		if (_isOpen && _autoClose != null) {
			_forceCloseTime -= Time.deltaTime;
			if (_forceCloseTime <= 0) {
				OnCloseTips ();
			}
		}
	}

	IEnumerator AutoClose()
	{
		yield return new WaitForSeconds (_autoCloseTime);
		OnCloseTips ();
	}

	void OnCloseTips()
	{
		// Clearing the timer here stops Update's countdown, so the toast closes only once.
		_autoClose = null;
		this._isOpen = false;
		_forceCloseTime = 0;
		if (this._callBack != null) {
			this._callBack(true);
		}
		SubMenuStateController.Instance.CloseSubMenu(SubMenuState.TOAST);
	}
}
