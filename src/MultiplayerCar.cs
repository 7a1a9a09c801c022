using UnityEngine;

/// <summary>
/// A car shown from received states. Each state is kept as the latest message, with the pose the
/// car is at when it arrives and the pose the state reaches when carried on by its velocities over
/// the network delay; the car glides from the one to the other over that delay.
/// </summary>
public class MultiplayerCar : MonoBehaviour
{
    SyncData latest = new SyncData();
    float receivedAt;
    bool received;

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
        data.networkDelay = (float)(Time.fixedTime - timeStamp);
        data.positionFrom = transform.position;
        data.rotationFrom = transform.rotation;
        data.positionTo = position + velocity * data.networkDelay;
        data.rotationTo = Quaternion.Euler(angularVelocity * (Mathf.Rad2Deg * data.networkDelay)) * rotation;
        latest = data;
        receivedAt = Time.time;
        received = true;
    }

    void Update()
    {
        if (received)
        {
            float t = latest.networkDelay > 0 ? (Time.time - receivedAt) / latest.networkDelay : 1;
            transform.position = Vector3.Lerp(latest.positionFrom, latest.positionTo, t);
            transform.rotation = Quaternion.Slerp(latest.rotationFrom, latest.rotationTo, t);
        }
    }
}
