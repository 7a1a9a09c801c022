using UnityEngine;

/// <summary>
/// The engine's looping sound: its pitch rises with the engine's RPM (a 0 to 1 share of the
/// car's range) times the car's pitch factor, at the volume it is given.
/// </summary>
public class EngineSoundController : MonoBehaviour
{
    public AudioSource source;

    float pitchFactor = 1;
    float rpmFactor;

    void Start()
    {
        source.loop = true;
        source.Play();
    }

    public void SetPitchFactor(float factor)
    {
        pitchFactor = factor;
        source.pitch = pitchFactor * (1 + rpmFactor);
    }

    public void SetRPMFactor(float factor)
    {
        rpmFactor = factor;
        source.pitch = pitchFactor * (1 + rpmFactor);
    }

    public void SetVolumeFactor(float factor)
    {
        source.volume = factor;
    }

    public void mute()
    {
        source.mute = true;
    }

    public void recoverSound()
    {
        source.mute = false;
    }
}
