using UnityEngine;
using TMPro;

/// <summary>
/// Holds the prompt label; the typed text is read from PopupController's input field instead.
/// </summary>
public class InputPopupHelper : MonoBehaviour {
	public TextMeshProUGUI text;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

}
