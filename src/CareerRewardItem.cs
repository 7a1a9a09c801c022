/*
 * A reward slot whose requirement and completed objects are always shown as opposites by
 * SetCompleted.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

#pragma warning disable

public class CareerRewardItem : MonoBehaviour
{
    public GameObject requirement;
    public GameObject completed;

	void Start () 
    {

	}
	
	void Update () 
    {

	}

    public void SetCompleted(bool comp)
    {
        requirement.SetActive(!comp);
        completed.SetActive(comp);
    }
}
