/*
 * Holds the clip lists for boost and impact sounds and returns a random clip from any of them; an
 * empty list throws on the index.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarSoundsShared : MonoBehaviour
{
    public List<AudioClip> boost = new List<AudioClip>();
    public List<AudioClip> carHit = new List<AudioClip>();
    public List<AudioClip> worldHit = new List<AudioClip>();
    public List<AudioClip> landingHit = new List<AudioClip>();

    public AudioClip GetRandomClip(List<AudioClip> list)
    {
        return list[Random.Range(0, list.Count)];
    }
}
