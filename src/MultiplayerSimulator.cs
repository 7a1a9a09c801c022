/*
 * Simulates network traffic for a MultiplayerCar. Ten times a second it samples the target car's
 * rigidbody and steering into a queue, and it hands each sample to SendTestData once sendDelay
 * (0.1 s) of fixed time has passed since the sample's timestamp. All work runs in FixedUpdate, so
 * timing follows physics steps rather than frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiplayerSimulator : MonoBehaviour 
{
	public Transform targetCar;
	public MultiplayerCar multiplayerCar;

	private int currentFrame = 0;

	public List<Message> messages = new List<Message>();

	private float sendTimer = 0f;
	private double timer = 0;
	private int sendFPS = 10;
	private double sendDelay = 0.1;
	private int sendFrame = 3;
	// Use this for initialization
	void Start () 
	{
		
	}

	/// <summary>
	/// Encodes the steering sign as 0 for none, 1 for positive and 2 for negative, so the magnitude
	/// is lost.
	/// </summary>
	private byte GetSteeringByte(float steering)
	{
		byte steeringByte = 0;
		if(steering != 0f)
		{
			if(steering > 0f) 
			{
				steeringByte = 1;
			}
			else
			{
				steeringByte = 2;
			}
		}
		return steeringByte;
	}
	
	void FixedUpdate () 
	{
		timer += Time.fixedDeltaTime;
		currentFrame++;

		sendTimer += Time.fixedDeltaTime;
		// The timer is reset to zero rather than reduced, so any overshoot past 0.1 s is discarded
		// at each sample.
		if (sendTimer >= 1f / sendFPS)
		{
			Debug.Log("fixed time: " + Time.fixedTime); 
			sendTimer = 0f;
                
			Rigidbody carRigidBody = targetCar.GetComponentInChildren<ArcadeCarController>().carRigidBody;
			
			Message message;
			
			message = new Message()
			{
				position = carRigidBody.position,
				rotation = carRigidBody.rotation,
				velocity = carRigidBody.velocity,
				angVel = carRigidBody.angularVelocity,
				steering = targetCar.GetComponentInChildren<ArcadeCarController>().steeringInput,
				timeStamp = Time.fixedTime
			};

			messages.Add(message);
		}

		List<int> indexToRemove = new List<int>();
		indexToRemove.Clear();

		for (int i = 0; i < messages.Count; i++)
		{
			// For example, a sample stamped 3.0 is sent on the first step whose fixedTime is at or
			// past 3.1.
			if (Time.fixedTime >= messages[i].timeStamp + sendDelay)
			{
				Message msg = messages[i];
				multiplayerCar.SendTestData(msg.position, msg.rotation, msg.velocity, msg.angVel, msg.steering, msg.timeStamp);

				indexToRemove.Add(i);
			}
		}

		// Removing from the back keeps the remaining stored indices valid.
		for (int i = indexToRemove.Count - 1; i >= 0; i--)
		{
			messages.RemoveAt(indexToRemove[i]);
		}

	}
    
	
	public struct Message
	{
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 velocity;
		public Vector3 angVel;
		public float steering;
				
		public double timeStamp;
	}
}
