/*
 * Mutable record of one networked car state: physics values, inputs and flags, timing fields, and
 * a from/to pose pair. MultiplayerVisualization reads position, positionTo and rotationTo from it.
 */
using UnityEngine;

public class SyncData
{
    public Vector3 position;
	public Vector3 velocity;
    public Quaternion rotation;
	public Vector3 angularVelocity;
	public float velocityMagnitude;
    public float steerInput;
    public bool drifting;
    public bool boosting;
    public bool sleeping;
    public float acceleration;
    public double timeStamp;
    public float networkDelay;
    public float delayScalar;
    
    public Vector3 positionFrom;
	public Quaternion rotationFrom;
    public Vector3 positionTo;
    public Quaternion rotationTo;

    public bool used;    
}
