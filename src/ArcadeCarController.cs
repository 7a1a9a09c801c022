using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

/// <summary>
/// A race car's arcade driving. Once the race starts the engine runs and the car speeds up toward
/// its top speed (its boost top speed while boosting) and turns by the steering input; a bot
/// steers itself along the race line. There is no physics engine under it: the car moves along
/// its heading at its speed, and its rigidbody carries that velocity for the tires, sounds and
/// network. It tells its tires, sounds and shadow its speed, boost, drift and ground state, keeps
/// its place on the race line, and links to its lap check and its player.
/// </summary>
public class ArcadeCarController : MonoBehaviour
{
    /// <summary>
    /// How the car's tires touch the track: trackTires is the number on it (grounded, not
    /// off-road).
    /// </summary>
    public struct TrackParameters
    {
        public int trackTires;
    }

    public MyPlayer player;
    public StoredCar storedCar;

    /// <summary>
    /// The car's stats with its upgrades: top speeds, acceleration, turning.
    /// </summary>
    public CarProperties.Values upgradeLevels;

    public LapCheck lapCheck;
    public CarShadow shadow;
    public Rigidbody carRigidBody;

    /// <summary>
    /// The body model, which leans on its z axis.
    /// </summary>
    public Transform carModel;

    /// <summary>
    /// -1 full left to 1 full right.
    /// </summary>
    public float steeringInput;

    public bool boosting;
    public bool engineRunning;

    /// <summary>
    /// A ghost replays a recorded race.
    /// </summary>
    public bool isGhost;

    /// <summary>
    /// Index of the race line's point nearest the car.
    /// </summary>
    public int lastSplineIndex;

    public event Action OnBoostStart;

    TireController[] tires = new TireController[0];
    float speed;
    bool wasBoosting;
    bool bot;
    float botDifficulty;

    // The car's place on the starting grid, where a restart puts it back.
    Vector3 startPosition;
    Quaternion startRotation;

    // A bot aims at the race line this many points ahead of the car.
    const int BotLookAhead = 3;

    public Vector3 velocity { get { return carRigidBody.velocity; } }
    public float velocityMagnitude { get { return carRigidBody.velocity.magnitude; } }
    public Vector3 transformUp { get { return transform.up; } }

    void Awake()
    {
        tires = GetComponentsInChildren<TireController>();
        lapCheck = GetComponentInChildren<LapCheck>();
        startPosition = transform.position;
        startRotation = transform.rotation;
        Race.OnRaceStart += OnRaceStart;
        Race.OnResetGame += OnResetGame;
    }

    void OnDestroy()
    {
        Race.OnRaceStart -= OnRaceStart;
        Race.OnResetGame -= OnResetGame;
    }

    void OnRaceStart()
    {
        engineRunning = true;
    }

    /// <summary>
    /// A restart stops the car on its place on the grid.
    /// </summary>
    void OnResetGame()
    {
        engineRunning = false;
        speed = 0;
        carRigidBody.velocity = Vector3.zero;
        transform.position = startPosition;
        transform.rotation = startRotation;
    }

    void FixedUpdate()
    {
        // OnBoostStart fires on the step the boost turns on.
        if (boosting && !wasBoosting && OnBoostStart != null)
        {
            OnBoostStart();
        }
        wasBoosting = boosting;

        Spline spline = SceneReferences.Instance != null ? SceneReferences.Instance.DefaultSpline : null;
        if (spline != null)
        {
            lastSplineIndex = spline.GetClosestIndex(transform.position, 0, spline.RealPoints.Count);
            if (bot)
            {
                // Steer toward the race line ahead: full lock once it lies square to the side.
                Vector3 target = spline.GetPointWithIndex((lastSplineIndex + BotLookAhead) % spline.RealPoints.Count, true).pos;
                steeringInput = Mathf.Clamp(Vector3.Dot(transform.right, (target - transform.position).normalized), -1, 1);
            }
        }

        if (engineRunning)
        {
            float topSpeed = boosting ? GetBoostMaxSpeed() : GetMaxSpeed();
            if (bot)
            {
                // Difficulty -1..1 takes up to a tenth off or adds it to a bot's top speed.
                topSpeed *= 1 + botDifficulty * 0.1f;
            }
            float step = upgradeLevels.acceleration * Time.fixedDeltaTime;
            speed = speed < topSpeed ? Mathf.Min(speed + step, topSpeed) : Mathf.Max(speed - step, topSpeed);
            transform.Rotate(0, steeringInput * upgradeLevels.turnSpeed * Time.fixedDeltaTime, 0);
            carRigidBody.velocity = transform.forward * speed;
            transform.position += carRigidBody.velocity * Time.fixedDeltaTime;
        }
    }

    public float GetMaxSpeed()
    {
        return upgradeLevels.normalMaxSpeed;
    }

    public float GetBoostMaxSpeed()
    {
        return upgradeLevels.boostMaxSpeed;
    }

    public bool IsBoosting()
    {
        return boosting;
    }

    /// <summary>
    /// The car drifts while it turns at speed.
    /// </summary>
    public bool IsDrifting()
    {
        return steeringInput != 0 && velocityMagnitude > 0;
    }

    public bool IsGrounded()
    {
        return Array.Exists(tires, t => t.IsGrounded());
    }

    public TrackType[] GetTrackTypes()
    {
        return Array.ConvertAll(tires, t => (TrackType)t.GetTrackType());
    }

    public TrackParameters GetTrackParameters()
    {
        return new TrackParameters { trackTires = Array.FindAll(tires, t => t.IsGrounded() && !t.GetTrackData().offroad).Length };
    }

    /// <summary>
    /// Whether this is the local player's own car.
    /// </summary>
    public bool IsPlayer()
    {
        return player != null && player.IsMe;
    }

    public bool IsGhost()
    {
        return isGhost;
    }

    /// <summary>
    /// Seen by a camera, as its shadow tells; a car without a shadow counts as seen.
    /// </summary>
    public bool IsVisible()
    {
        return shadow == null || shadow.IsVisible();
    }

    /// <summary>
    /// The body's lean in degrees, 0 to 360.
    /// </summary>
    public float GetModelAngle()
    {
        return carModel.localEulerAngles.z;
    }

    public string GetUsername()
    {
        return player != null ? player.Username : name;
    }

    /// <summary>
    /// The share of the whole race driven, 0 to 1: laps done plus the place on the race line.
    /// </summary>
    public float GetRaceTotalProgress()
    {
        float lap = (float)lastSplineIndex / SceneReferences.Instance.DefaultSpline.RealPoints.Count;
        return Mathf.Clamp01((lapCheck.CurrentLap + lap) / GameManager.Instance.Settings.LapCount);
    }

    /// <summary>
    /// The car's run: the car driven and its race time.
    /// </summary>
    public JsonObject GetMetadata()
    {
        JsonObject data = new JsonObject();
        data["car"] = storedCar.prefabName;
        data["time"] = lapCheck.TotalTime;
        return data;
    }

    /// <summary>
    /// Hands the car to a bot of this difficulty, -1 (easiest) to 1.
    /// </summary>
    public void ActivateBot(float difficulty)
    {
        bot = true;
        botDifficulty = difficulty;
    }

    public void DisableBot()
    {
        bot = false;
        steeringInput = 0;
    }
}
