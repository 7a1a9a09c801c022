/*
 * After Update each frame, moves one marker to the position of mpCar's latest SyncData and a
 * second marker to its positionTo, with both oriented by rotationTo.
 */
using UnityEngine;

public class MultiplayerVisualization : MonoBehaviour
{
	public MultiplayerCar mpCar;
	public Transform latestMessagePos;
	public Transform extrapolatedPos;

	// Use this for initialization
	void Start()
	{
		
	}

	// Update is called once per frame
	void Update()
	{

		
	}

	void LateUpdate()
	{
		SyncData latestMessage = mpCar.GetLatestMessage();
		latestMessagePos.position = latestMessage.position;
		latestMessagePos.rotation = latestMessage.rotationTo;

		extrapolatedPos.position = latestMessage.positionTo;
		extrapolatedPos.rotation = latestMessage.rotationTo;


	}
}
