/*
 * Drives a car's audio from its physics state. Each FixedUpdate scales volume for player, opponent
 * or ghost, feeds the drift and offroad loops, and derives a smoothed engine RPM that goes to the
 * engine sound controller along with pitch and volume factors. Init must run before FixedUpdate,
 * since it finds the car, reads its speed limits and subscribes the boost sound. A flag guards it,
 * so an early or repeated call is harmless. One-shot effects share one source and draw from the
 * CarSoundsShared clip lists, and mute only sets a flag that the other methods check.
 */
using UnityEngine;

public class CarSoundController : MonoBehaviour
{
    public EngineSoundController engine;
	public AudioSource driftSource;
	public AudioSource effectSource;
	public AudioSource offroadSource;
	public AudioClip driftLoop;
	public AudioClip driftGravel;

	float volumeFactor = 1;
	public float pitchFactor = 1;

	float driftVolume;
	float globalVolume = 0.5f;

	ArcadeCarController car;
	
	float engineRPM;
	TrackType currentType;

	public CarSoundsShared sharedSounds;

	float carMaxSpeed;
	float range;

    void Start()
	{
        globalVolume = SettingsManager.GetFloat("sound_volume");
        // The player keeps this full-volume factor; FixedUpdate lowers it each step for other
        // cars.
        volumeFactor = 1f * globalVolume;
        Init();
	}

    bool inited = false;
	public void Init()
	{
        if (!inited)
        {
            inited = true;
            car = GetComponentInParent<ArcadeCarController>();

            driftSource.clip = driftLoop;
            driftSource.volume = 0;
            offroadSource.volume = 0;

            if (car != null)
            {
                car.OnBoostStart += PlayNitro;
                carMaxSpeed = car.GetMaxSpeed();
                // range normalizes engine RPM in FixedUpdate. With max speed 30 and boost max
                // speed 1.5 it is 135.
                range = carMaxSpeed * car.GetBoostMaxSpeed() * 3;
            }
        }
	}

    public void mute()
    {
        // The drift source is muted in SetDrift, and the offroad and effect sources are zeroed on
        // their next call.
        m_bMuteFlag = true;
        if (engine != null)
        {
            Debug.Log ("devlog engine != null");
            engine.mute();
        }
    }

    public void recoverSound()
    {
        m_bMuteFlag = false;
        if (engine != null)
        {
            engine.recoverSound();
        }

    }
	bool m_bMuteFlag = false;

	float oldDriftValue;

	public void SetDrift(float value)
    {
        // Work is skipped unless the input has moved more than 0.05 from the last smoothed value.
        if (Mathf.Abs(value - oldDriftValue) > 0.05f)
        {
            TrackType[] types = car.GetTrackTypes();
            // The clip follows the first tire that reports asphalt or gravel; any other surface
            // type leaves the current clip in place.
            for (int i = 0; i < types.Length; ++i)
            {
                if (types[i] == TrackType.ASPHALT)
                {
                    driftSource.clip = driftLoop;
                    break;
                }
                else if (types[i] == TrackType.GRAVEL)
                {
                    driftSource.clip = driftGravel;
                    break;
                }
            }
            
            // Smooths toward the input. At a 0.02 s fixed step the factor is 0.06, so moving from
            // 0 toward 1.0 gives a level of 0.06 and a pitch of 0.38.
            driftVolume = Mathf.Lerp(driftVolume, value, Time.fixedDeltaTime * 3f);
            oldDriftValue = driftVolume;
            driftSource.pitch = (0.35f + driftVolume * 0.5f);
            driftSource.volume = Mathf.Clamp01(driftVolume) * volumeFactor;
        }

        // When the input falls below 0.05, the loop is silenced at once instead of fading out.
        if (oldDriftValue > value && value < 0.05f && driftSource.volume > 0)
        {
            oldDriftValue = 0;
            driftSource.volume = 0;
        }

        if (driftSource != null && driftSource.mute != m_bMuteFlag)
        {
            driftSource.mute = m_bMuteFlag;
        }
    }

    float oldOffroadVolume;

    public void CheckAndPlayOffroad()
    {
        if (m_bMuteFlag)
        {
            offroadSource.volume = 0;
            return;
        }

        float currentVolume = offroadSource.volume;        // Current volume
        float newVolume = 0;

        // The target is full offroad volume only when grounded on a surface whose trackTires value
        // is under 4; otherwise it is 0.
        if (car.IsGrounded() && car.GetTrackParameters().trackTires < 4)
        {
            newVolume = 1f * volumeFactor;
        }

        currentVolume = Mathf.Lerp(currentVolume, newVolume, Time.fixedDeltaTime * 10f);

        // Volume is applied in one step, and only when the target differs from the last applied
        // value by more than 0.05.
        if (Mathf.Abs(newVolume - oldOffroadVolume) > 0.05f)
        {
            oldOffroadVolume = newVolume;
            offroadSource.volume = newVolume;
        }

        if (oldOffroadVolume > newVolume && newVolume < 0.05f && offroadSource.volume > 0)
        {
            oldOffroadVolume = 0;
            offroadSource.volume = 0;
        }
    }

    public void PlayNitro()
    {
        if (m_bMuteFlag)
        {
            effectSource.volume = 0;
            return;
        }
        
        // Each one-shot resets volume and pitch first, because every effect shares effectSource.
        effectSource.volume = volumeFactor;
        effectSource.pitch = 1;
        if (effectSource.gameObject.activeInHierarchy)
        {
            effectSource.PlayOneShot(sharedSounds.GetRandomClip(sharedSounds.boost));
        }
    }

    public void PlayCarHit(float impactForce)
    {
        if (m_bMuteFlag)
        {
            effectSource.volume = 0;
            return;
        }
        
        effectSource.volume = volumeFactor;
        effectSource.pitch = 1;
        if (effectSource.gameObject.activeInHierarchy)
        {
            effectSource.PlayOneShot(sharedSounds.GetRandomClip(sharedSounds.carHit));
        }
    }

    public void PlayWorldHit(float impactForce)
    {
        if (m_bMuteFlag)
        {
            effectSource.volume = 0;
            return;
        }
        
        effectSource.volume = volumeFactor;
        effectSource.pitch = 1;
        if (effectSource.gameObject.activeInHierarchy)
        {
            effectSource.PlayOneShot(sharedSounds.GetRandomClip(sharedSounds.worldHit));
        }
    }

    public void PlayLandingHit(float impactForce)
    {
        if (m_bMuteFlag)
        {
            effectSource.volume = 0;
            return;
        }
        
        effectSource.volume = volumeFactor;
        effectSource.pitch = 1;
        if (effectSource.gameObject.activeInHierarchy)
        {
            effectSource.PlayOneShot(sharedSounds.GetRandomClip(sharedSounds.landingHit));
        }
    }

	public void FixedUpdate()
    {
        if (car == null || engine == null || GameManager.Instance == null)
		{
			return;
		}

        // Opponents play at 30% and ghosts at 15% of the global volume.
        if (!car.IsPlayer())
        {
            if(car.IsGhost())
            {
           		volumeFactor = 0.15f * globalVolume;
            }
            else
            {
           		volumeFactor = 0.3f * globalVolume;
            }
        }
		
		if(car.IsGrounded() && car.IsDrifting())
        {
            // At half of max speed the drift input is 0.85. Above max speed it passes 1, which
            // SetDrift clamps for volume but not for pitch.
            SetDrift(0.35f + car.velocityMagnitude / carMaxSpeed);
        }
        else
		{
			SetDrift(0);
		}

		CheckAndPlayOffroad();

		// Blends total speed with forward speed half and half, so sliding sideways raises RPM less
		// than driving straight.
		float tempMagnitude = Mathf.Lerp(car.velocityMagnitude, Vector3.Dot(car.velocity, car.transform.forward), 0.5f);
		if (car.IsDrifting())
		{
			// While drifting, RPM is pinned near 35% of range. With range 135 and a speed of 20
			// this gives 47.25 + 8 = 55.25.
			tempMagnitude = range * 0.35f + tempMagnitude * 0.4f;
		}
		else if (!car.IsBoosting())
		{
			tempMagnitude *= 1.2f;
		}

		if(car.IsBoosting())
		{
			tempMagnitude *= 1.5f;
		}

		if(!car.IsGrounded())
		{
			tempMagnitude *= 1.5f;
		}

		engineRPM = Mathf.Lerp(engineRPM, tempMagnitude, Time.fixedDeltaTime * 10f);
        
        if (engine != null)
		{
			engine.SetPitchFactor(pitchFactor);
			engine.SetRPMFactor(engineRPM / range);
            engine.SetVolumeFactor(volumeFactor * 0.75f);
		}

        // Loops start only once their volume is above 0, and keep playing silently when it returns
        // to 0.
        if(!driftSource.isPlaying && driftSource.gameObject.activeInHierarchy && driftSource.volume > 0)
		{
			driftSource.Play();
		}

        if(!offroadSource.isPlaying && offroadSource.gameObject.activeInHierarchy && offroadSource.volume > 0)
		{
			offroadSource.Play();
		}
	}
}
