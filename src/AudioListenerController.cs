/*
 * Keeps the race's audio listener just above the camera's target and turned to the camera's
 * heading, so sound is heard from the target's position.
 */
using UnityEngine;

public class AudioListenerController : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        MusicManager.Instance.SetAudioListenerInRace(GetComponent<AudioListener>());
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if(CameraController.Instance != null && CameraController.Instance.target != null)
        {
            transform.position = CameraController.Instance.target.position + new Vector3(0, CameraController.Instance.offset.y * 0.4f, 0);
            Vector3 f = CameraController.Instance.transform.forward;
            f.y = 0;
            f.Normalize();
            // The listener faces straight down with its up axis along the camera's flattened
            // forward, so left and right match the screen.
            transform.rotation = Quaternion.LookRotation(-Vector3.up, f);
        }
    }
}
