using UnityEngine;

using UnityEngine.UI;


public class PlayHightlightController : MonoBehaviour
{
	public RectTransform highLightItem;
	public float time;
	private float timer = 0;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		timer += Time.deltaTime;
		if (timer >= time) {
			timer = 0;
		}
		// progress runs from 0 up to below 1; time must be above zero or this divides by zero.
		float progress = (timer) / time;


		// Offset in widths: sin(progress times pi/2) minus 0.5, doubled; progress 0 gives minus
		// one width and progress 1 one width.
		float value = (Mathf.Sin(progress * Mathf.PI * 0.5f) - 0.5f) * this.GetComponent<RectTransform>().rect.width * 2;
		highLightItem.anchoredPosition = new Vector2 (value,0);
	}
}
