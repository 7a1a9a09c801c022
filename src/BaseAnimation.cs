using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Base for timed animations. Once animate is set, Animate receives progress from 0 to 1 over
/// duration seconds, after waiting delay seconds.
/// </summary>
public class BaseAnimation : MonoBehaviour {


	public Action<GameObject> OnAniComplete;
	
	protected void OnEnable(){
	
	}
	public float delay;
	public float duration=0;
	public bool animate = false;
	public float timer = 0;
	public bool delayReset =true;
	
	// Update is called once per frame
	protected void Update () {
		if(animate){
			timer += Time.deltaTime;
			// Completion is checked before the final Animate call, which is passed progress
			// clamped to 1 on the end frame.
			if (timer >=duration + delay){
				animate = false;
				if (OnAniComplete != null)
					OnAniComplete(this.gameObject);

			}
			
			if(duration > 0 && timer > delay){
				// InitSetting runs once, when the delay first elapses, so the start state is taken
				// from where the object sits then.
				if(delayReset){
					InitSetting();
					delayReset = false;
				}
				Animate(Mathf.Clamp01((timer - delay) / duration));
			}
		}
	}
	
	public bool IsAnimating()
	{
		return animate;
	}

	public virtual void  Animate(float fPercent)
	{
	}
	
	public virtual void InitSetting()
	{
	}
}
