/*
 * Opens once: OpenBeam disables the collider at once, then after half a second rotates the object
 * about X over one second; later calls do nothing.
 */
using VallaNex;
using VallaNex.Easing;
using UnityEngine;

public class BeamController : ActionBehaviour
{
    public static BeamController Instance;

    public bool IsOpen { get; private set; }

    void Awake()
    {
        Instance = this;

        var actionHandler = this.actionHandler;
    }

    public void OpenBeam()
    {
        if (!IsOpen)
        {
            GetComponent<BoxCollider>().enabled = false;
            this.actionHandler.Delay(0.5f)
               .RotateTo(this.gameObject, Quaternion.Euler(-83.63f, 0, 0), 1f, EasingType.LINEAR);
            IsOpen = true;
        }
    }
}
