/*
 * Displays a chest chosen by ChestType and wobbles it until it is opened. ShowChest activates the
 * matching chest and holds it on the first frame of its open clip. OpenChest stops the wobble and
 * plays the clip at normal speed, at most once per enable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable

public class ChestController : MonoBehaviour
{

    [System.Serializable]
    public class Reward
    {
        public GameObject root;
        public ChestType type;
        public string openAnimationClip;

    }
    public List<Reward> chests = new List<Reward>();

    public Transform chestRoot;
    public GameObject ribbonRoot;
    public ParticleSystem chestParticles;

    int currentChest=0;

    bool rotate = true;
    bool bIsPlayed = false;

    public void OnEnable()
    {
        bIsPlayed = false;
    }

    void Update () 
    {
        if (rotate)
        {
            // A sine wobble with phase offsets: about ±30 degrees of yaw and small tilts of ±3 and
            // ±2 degrees.
            Vector3 rotation = new Vector3(Mathf.Sin(Time.time + 0.30f) * 3.0f, Mathf.Sin(Time.time + 0.0f) * 30f, Mathf.Sin(Time.time + 0.60f) * 2.0f);
            chestRoot.localRotation = Quaternion.Euler(rotation);
        }
        else
        {
            // After opening, the chest eases back to no rotation instead of snapping.
            chestRoot.localRotation = Quaternion.Slerp(chestRoot.localRotation, Quaternion.identity, Time.deltaTime * 8.0f);
        }
    }

    public void OpenChest()
    {
        rotate = false;
        if (bIsPlayed == false)
        {
            bIsPlayed = true;
            var chest = chests[currentChest];
            chest.root.GetComponent<Animator>().speed = 1;
            chest.root.GetComponent<Animator>().Play(chest.openAnimationClip, -1, 0);
        }

        int numParticles = Random.Range(0, 0);
        chestParticles.Emit(numParticles);
    }

    public void DisableAll()
    {
        for(int i = 0; i < chests.Count; ++i)
        {
            chests[i].root.SetActive(false);
        }
    }

    public void ShowChest(ChestType chestType)
    {
        rotate = true;
        DisableAll();
        ribbonRoot.SetActive(true);
        // Falls back to index 0 when no chest has the requested type; in that case that root is
        // not activated.
        currentChest = 0;

        for(int i = 0; i< chests.Count; ++i)
        {
            if (chests[i].type == chestType)
            {
                currentChest = i;
                chests[i].root.SetActive(true);
                break;
            }
        }

        var chest = chests[currentChest];
        // Speed 0 holds the open clip on its first frame, which shows the chest closed.
        chest.root.GetComponent<Animator>().speed = 0;
        chest.root.GetComponent<Animator>().Play(chest.openAnimationClip, -1, 0);
    }
}
