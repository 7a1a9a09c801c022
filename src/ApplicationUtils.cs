/*
 * Offers a static quit request through Unity, and kills the process from Update once isKilling has
 * been true for one second of frame time. It also logs pause and resume.
 */
using System.Diagnostics;
using UnityEngine;

public class ApplicationUtils : MonoBehaviour
{
    private static bool isKilling;
    private static float killTimer = 0;

    void Start()
    {
    }

    void Update()
    {
        if (isKilling)
        {
            killTimer += Time.deltaTime;

            if (killTimer >= 1f)
            {
                Kill();
                isKilling = false;
            }
        }
    }

    public static void KillApplication()
    {
        Application.Quit();
    }

    void Kill()
    {
        Process.GetCurrentProcess().Kill();
    }

    public void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            UnityEngine.Debug.Log("ApplicationUtils: Unity paused");
        }
        else
        {
            UnityEngine.Debug.Log("ApplicationUtils: Unity resumed");
        }
    }
}
