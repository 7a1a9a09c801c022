/*
 * Simulates one wheel's raycast suspension on the car's rigidbody. Each FixedUpdate probes
 * downward from above the wheel with the precomputed triangle raycast. Where the precalc reports a
 * property at the start point, it also casts a physics ray, and that hit wins if it is closer. The
 * contact gives surface type and data, point, normal and distance. The distance becomes
 * compression, which drives the spring-damper force and the tire model's height and spin. Init
 * must run before the first probe because it sets the ray lengths and the precalc reference. Ghost
 * cars use DoGhostTireUpdate, which probes and poses the tire without applying force.
 */
using UnityEngine;
using RaycastPrecalc;


/// <summary>
/// Tire controller.
/// </summary>
public class TireController : MonoBehaviour
{
    public static int tireIDCounter = 0;
    public Transform tireModel;
    float compression;

    public AnimationCurve suspensionForce;

    Vector3 force;

    public Rigidbody rigidbody;
    public ContactData contact = new ContactData();

    public LayerMask hitMask;
    /// <summary>
    /// If a tire stays airborne longer than AirThreshold seconds, landing arms airSuspension, which
    /// stiffens the spring for AirThresholdTimer seconds.
    /// </summary>
    const float AirThreshold = 0.2f;
    float airTime;

    const float AirThresholdTimer = 0.4f;
    bool airSuspension;
    float airTimeTimer;

    public float suspensionDistance = 1;
    public float forceMultiplier = 50;

    public ArcadeCarController car;

    public float tireSize = 0.4f;

    [Range(0, 1)]
    public float tireVisualPosition = 1;

    [Range(0, 1)]
    public float minTirePosition = 0.3f;

    [Range(0, 1)]
    public float minTirePositionTilted = 0.3f;

    [Range(0, 1)]
    public float tireMenuPosition = 1;

    public float tiltDir = 1;

    Vector3 tireAngle = new Vector3(0, 0, 0);
    Quaternion tireAngleQ = Quaternion.identity;
    Vector3 tirePosition = Vector3.zero;

    //  track flags
    int triangleCache = -1;

    int tireID = 0;

    RaycastPrecalculate precalc;
    HitInfo myHitInfo;
    Vector3 start;
    Vector3 end;
    bool init = false;

    // Compression hack
    int balanceTimer = 0;
    int balanceTime;

    void Awake()
    {
        tireID = tireIDCounter;
        tireIDCounter++;

        if (GameManager.Instance != null)
        {
            contact.data = TrackProperties.Shared.GetTrackData(0);
        }

        // Starts at 0 or 1 at random, so the tires of off-screen cars skip different physics steps
        // instead of all the same one.
        balanceTimer = Random.Range(0, 2);
    }

    void Start()
    {
        Init();
    }

    public bool IsGrounded()
    {
        // A miss sets compression to 1.3, so a tire that hits nothing reads as airborne. Hits up
        // to compression 1.2 count as grounded.
        return compression < 1.2f;
    }

    public TrackData GetTrackData()
    {
        return contact.data;
    }

    public void ResetTrackType()
    {
        if (contact.type == (int)TrackType.RESET)
        {
            contact.type = (int)TrackProperties.Shared.defaultTrackType;
        }
    }

    public int GetTrackType()
    {
        return contact.type;
    }

    public void SetTightness(float factor)
    {
        // A factor of 1 gives 66, stiffer than the default 50.
        forceMultiplier = 66 * factor;
    }

    public Vector3 GetNormal()
    {
        return contact.normal;
    }

    public float GetCompression()
    {
        return compression;
    }

    public void Reset()
    {
        contact.hit = false;
        contact.data = TrackProperties.Shared.GetTrackData((int)TrackProperties.Shared.defaultRoadType);
        contact.type = 0;

        compression = 0;
        airTime = 0;
        airSuspension = false;

        turnAngle = 0;

        tireAngle = new Vector3(0, turnAngle + tiltDir * 90, 360);
        tireModel.localRotation = Quaternion.Euler(tireAngle);
    }

    float turnAngle = 0;

    public void Init()
    {
        if (!init)
        {
            turnAngle = 0;
            init = true;

            // With suspensionDistance 1, the ray starts 0.5 above the tire and is 1.82 long, so it
            // ends 1.32 below the tire.
            offset = 0.32f;
            raiseOffset = suspensionDistance * 0.5f;
            rayLength = suspensionDistance + raiseOffset + offset;

            precalc = RaycastPrecalculate.Instance;

            tireAngle = new Vector3(0, turnAngle + tiltDir * 90, 360);
            tireModel.localRotation = Quaternion.Euler(tireAngle);
        }
    }


    // Compression hack
    private float raiseOffset;
    private float offset;
    private float rayLength;

    public void FixedUpdate()
    {
        // balanceTimer alternates 0 and 1, and the step is skipped whenever it equals balanceTime.
        // Tires of off-screen cars therefore run only every other step.
        if (!car.IsVisible())
        {
            balanceTimer++;
            if (balanceTimer > 1)
            {
                balanceTimer = 0;
            }

            if (balanceTimer == balanceTime)
            {
                return;
            }
        }
            
        contact.hit = false;
        start = transform.position + (car.transformUp * raiseOffset);
        end = start - (car.transformUp * rayLength);

        if (precalc.RaycastFast(triangleCache, start, end, out myHitInfo))
        {
            contact.hit = true;
            // The hit triangle's ID gives the surface type and is kept as a hint for the next fast
            // raycast; a miss clears the hint to -1.
            contact.type = TrackProperties.Shared.GetTrackType(myHitInfo.triangleID);
            contact.data = TrackProperties.Shared.GetTrackData(contact.type);
            contact.point = myHitInfo.point;
            contact.normal = myHitInfo.normal;
            // Scaled by rayLength into world units so it can be compared with the Physics.Raycast
            // distance below.
            contact.distance = myHitInfo.distance * rayLength;
            triangleCache = myHitInfo.triangleID;
        }
        else
        {
            triangleCache = -1;
        }

        bool useRaycast = precalc.HasProperty(start);

        if (useRaycast)
        {
            Ray ray = new Ray(start, -car.transformUp);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, rayLength, hitMask))
            {
                // The physics hit replaces the fast hit only when it is closer. A collider with no
                // TrackProperty keeps the previous contact type.
                if (!contact.hit || hit.distance < contact.distance)
                {
                    contact.hit = true;
                    TrackProperty properties = null;
                    if(TrackProperty.All.ContainsKey(hit.collider.gameObject))
                    {
                        properties = TrackProperty.All[hit.collider.gameObject];
                    }

                    if (properties != null)
                    {
                        contact.type = (int)properties.type;
                    }
                    else
                    {}

                    contact.data = TrackProperties.Shared.GetTrackData(contact.type);
                    contact.point = hit.point;
                    contact.normal = hit.normal;
                    contact.distance = hit.distance;
                }
            }
        }

        if (contact.hit)
        {
            // Distance is measured from the ray start, so the raise offset is removed first. With
            // suspensionDistance 1, a hit at 1.0 gives compression 0.5, and a hit closer than 0.5
            // gives a negative value.
            float actualDistance = contact.distance - raiseOffset;
            compression = actualDistance / suspensionDistance;

            ApplyCompressionForce();
        }
        else
        {
            compression = 1.3f;
        }

        if (!IsGrounded())
        {
            airTime += Time.deltaTime;
        }
        else
        {
            // Landing after more than 0.2 s in the air opens the 0.4 s window of stiffer springs.
            if (airTime > AirThreshold)
            {
                airSuspension = true;
                airTimeTimer = 0;
            }
            airTime = 0;
        }

        if (airSuspension)
        {
            airTimeTimer += Time.fixedDeltaTime;
            if (airTimeTimer > AirThresholdTimer)
            {
                airSuspension = false;
            }
        }

        if (car.IsVisible())
        {
            UpdateTireModel();
        }
    }

    public void UpdateForGarage()
    {
        // With tireMenuPosition 1, suspensionDistance 1 and tireSize 0.4, the tire sits 0.6 below
        // its anchor.
        float pos = tireMenuPosition * suspensionDistance - tireSize;
        this.tireModel.transform.localPosition = new Vector3(0, -pos, 0); // 0.4 = tire size
    }

    public void SetTireTurnAngle(float angle, float lerpValue)
    {
        turnAngle = Mathf.Lerp(turnAngle, angle, lerpValue);
    }

    public void UpdateTireModel()
    {
        float localMinTirePosition = minTirePosition;
        float carAngle = car.GetModelAngle();

        // Maps 0..360 to -180..180, so 350 becomes -10.
        if (carAngle > 180)
        {
            carAngle = -(360 - carAngle);
        }

        // When the body leans away from this tire's side, the lowest tire position moves toward
        // minTirePositionTilted. It reaches that value at 17 degrees and is halfway at 8.5.
        if ((carAngle > 0 && tiltDir < 0) || 
            (carAngle < 0 && tiltDir > 0))
        {
            localMinTirePosition = Mathf.Lerp(minTirePosition, minTirePositionTilted, Mathf.Abs(carAngle) / 17);
        }
        // The max keeps the tilted value from pulling the floor below minTirePosition.
        float maxPos = Mathf.Max(minTirePosition, localMinTirePosition);
        // Compression is clamped between that floor and 1, then scaled. Compression 0.5 with
        // suspensionDistance 1 and tireSize 0.4 gives y -0.1.
        tirePosition.y = -(Mathf.Clamp(compression, maxPos, 1f) * suspensionDistance - tireSize);

        if (Mathf.Abs(tirePosition.y - oldY) > 0.01f)
        {
            oldY = tirePosition.y;
            tireModel.localPosition = tirePosition;
        }

        if (car.engineRunning)
        {   
            // Spins a fixed 30 degrees per update while the engine runs, whatever the speed.
            tireAngle.z += 30f;
        }

        tireAngle.y = turnAngle + tiltDir * 90;         // 90 degree so wheels point up
        tireModel.localRotation = Quaternion.Euler(tireAngle);
    }

    public void DoGhostTireUpdate()
    {
        // Calls Init itself, so ghost tires work even before Start has run.
        Init();
        contact.hit = false;
        start = transform.position + (car.transformUp * raiseOffset);
        end = start - (car.transformUp * rayLength);

        if (precalc.RaycastFast(triangleCache, start, end, out myHitInfo))
        {
            contact.hit = true;
            contact.type = TrackProperties.Shared.GetTrackType(myHitInfo.triangleID);
            contact.data = TrackProperties.Shared.GetTrackData(contact.type);
            contact.point = myHitInfo.point;
            contact.normal = myHitInfo.normal;
            contact.distance = myHitInfo.distance * rayLength;
            triangleCache = myHitInfo.triangleID;
        }
        else
        {
            triangleCache = 0;
        }

        bool useRaycast = precalc.HasProperty(start);

        if (useRaycast)
        {
            Ray ray = new Ray(start, -car.transformUp);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, rayLength, hitMask))
            {
                if (!contact.hit || hit.distance < contact.distance)
                {
                    contact.hit = true;
                    TrackProperty properties = null;
                    if(TrackProperty.All.ContainsKey(hit.collider.gameObject))
                    {
                        properties = TrackProperty.All[hit.collider.gameObject];
                    }

                    if (properties != null)
                    {
                        contact.type = (int)properties.type;
                    }
                    else
                    {}

                    contact.data = TrackProperties.Shared.GetTrackData(contact.type);
                    contact.point = hit.point;
                    contact.normal = hit.normal;
                    contact.distance = hit.distance;
                }
            }
        }

        if (contact.hit)
        {
            float actualDistance = contact.distance - raiseOffset;
            compression = actualDistance / suspensionDistance;
        }
        else
        {
            compression = 1.3f;
        }

        UpdateTireModel();
    }

    /// <summary>
    /// Gets the tire position.
    /// </summary>
    public float GetTirePosition()
    {
        // Inverse of SetTirePosition: setting 0.2 gives a local y of -1.2, which reads back as
        // 0.2.
        return -tireModel.localPosition.y - 1;
    }

    /// <summary>
    /// Sets the tire position.
    /// </summary>
    public void SetTirePosition(float tirePos)
    {
        tireModel.localPosition = new Vector3(0, -(tirePos + 1), 0);
    }

    Vector3 tempUp;

    private float oldY;

    public void ApplyCompressionForce()
    {
        float mass = rigidbody.mass;

        tempUp = car.transformUp;

        // Spring force grows as compression falls. Compression 0.5, multiplier 50 and mass 1000
        // give 25000, and above compression 1 the force turns negative and pulls the body down.
        float compressionForce = (1 - compression) * forceMultiplier * mass;
        // Damping is the contact point's speed along the car's up axis. It is subtracted below, so
        // rising motion weakens the push and falling motion strengthens it.
        float dampingForce = Vector3.Dot(rigidbody.GetPointVelocity(contact.point), tempUp) * 1.55f * mass;

        if (airSuspension)
        {
            compressionForce *= 1.3f;
            dampingForce *= 1f;
        }

        if (car.boosting)
        {
            compressionForce *= 1.3f;
            dampingForce *= 1.15f;
        }

        if (compression < 0.7f)
        {            
            // Below 0.7 compression both forces grow. At 0.35, extraCompression is 0.5, so the
            // spring is multiplied by 1.75 and damping by 2.5.
            float extraCompression = (0.7f - compression) / 0.7f;
            compressionForce *= 1 + extraCompression * 1.5f;
            dampingForce *= 1 + extraCompression * 3;
        }

        if (dampingForce > 0)
        {
            dampingForce *= 1.15f;
        }

        // Adds a push along the surface normal: mass times 3 on flat ground, and never less than
        // half that because normal.y is clamped to 0.5.
        float normalForce = Mathf.Clamp(contact.normal.y, 0.5f, 1f) * mass * 3f;

        //  apply suspension force
        force = tempUp * (compressionForce - dampingForce);

        // The force is applied at the tire's own position, so uneven compression across tires also
        // tilts the body.
        rigidbody.AddForceAtPosition(force + contact.normal * normalForce, transform.position);
    }
}
