using UnityEngine;

using System.Collections.Generic;
using UnityEngine.UI;

public class PageIndicator : MonoBehaviour
{
	public GameObject refImage;

	private Image[] images;

	/// <summary>
	/// Children are rebuilt and the first dot highlighted.
	/// </summary>
	public void UpdateImages(int itemCount)
	{
		ClearItems ();
		// Destroy is deferred to end of frame, so the old children are still there: the dots are
		// taken from the new instances only.
		images = new Image[itemCount];
		for (int i = 0; i < itemCount; i++) {
			GameObject instance = Instantiate (refImage);
			instance.transform.SetParent (transform, false);
			images [i] = instance.GetComponentInChildren<Image> ();
		}
		OnPageChanged (0);
	}

	public void ClearItems()
	{
		List<Transform> children = new List<Transform> ();
		for (int i = 0; i < transform.childCount; i++) {
			children.Add (transform.GetChild (i));
		}
		for (int i = 0; i < children.Count; i++) {
			Destroy (children [i].gameObject);
		}
	}

	void OnDisable()
	{
		ClearItems ();
	}

	public void OnPageChanged(int page)
	{
		if (Utils.ArrayIsNullOrEmpty (images)) {
			return;
		}
		for (int i = 0; i < images.Length; i++) {
			if (images [i] != null) {
				// Only the dot at index page is white; an out-of-range page turns every dot black.
				images [i].color = page == i ? Color.white : Color.black;
			}
		}
	}
}
