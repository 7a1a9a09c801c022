/*
 * On Awake, writes the app version into an attached TextMeshPro label, if there is one.
 */
using TMPro;
using UnityEngine;

public class VersionText : MonoBehaviour {
    private void Awake()
    {
        var text = GetComponent<TextMeshProUGUI>();
        if (text != null)
        {
            text.text = "version " + Application.version;
        }
    }
}
