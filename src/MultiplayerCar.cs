using UnityEngine;

/// <summary>
/// A car shown from received states. Each state is kept as the latest message, with the pose the
/// car is at when it arrives and the pose the state reaches when carried on by its velocities over
/// the network delay; the car glides from the one to the other over that delay. On a race car,
/// the state's steering, boost and velocity go to its controller, and the car is moved only while
/// another device drives its player.
/// </summary>
public class MultiplayerCar : MonoBehaviour
{
    SyncData latest = new SyncData();
    float receivedAt;
    bool received;
    ArcadeCarController car;

    void Awake()
    {
        car = GetComponent<ArcadeCarController>();
    }

    public SyncData GetLatestMessage()
    {
        return latest;
    }

    /// <summary>
    /// Takes a state as if it had come over the network; timeStamp is the fixed time it was sent.
    /// </summary>
    public void SendTestData(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity, float steering, double timeStamp)
    {
        SyncData data = new SyncData();
        data.position = position;
        data.rotation = rotation;
        data.velocity = velocity;
        data.angularVelocity = angularVelocity;
        data.velocityMagnitude = velocity.magnitude;
        data.steerInput = steering;
        data.timeStamp = timeStamp;
        Receive(data, (float)(Time.fixedTime - timeStamp));
    }

    /// <summary>
    /// Takes a received state that was networkDelay seconds on its way.
    /// </summary>
    public void Receive(SyncData data, float networkDelay)
    {
        data.networkDelay = networkDelay;
        data.positionFrom = transform.position;
        data.rotationFrom = transform.rotation;
        data.positionTo = data.position + data.velocity * data.networkDelay;
        data.rotationTo = Quaternion.Euler(data.angularVelocity * (Mathf.Rad2Deg * data.networkDelay)) * data.rotation;
        latest = data;
        receivedAt = Time.time;
        received = true;
        if (car != null)
        {
            car.steeringInput = data.steerInput;
            car.boosting = data.boosting;
            car.carRigidBody.velocity = data.velocity;
        }
    }

    void Update()
    {
        if (received && (car == null || car.IsDrivenElsewhere()))
        {
            float t = latest.networkDelay > 0 ? (Time.time - receivedAt) / latest.networkDelay : 1;
            transform.position = Vector3.Lerp(latest.positionFrom, latest.positionTo, t);
            transform.rotation = Quaternion.Slerp(latest.rotationFrom, latest.rotationTo, t);
        }
    }
}
