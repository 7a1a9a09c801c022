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
    /// The boost tank, 0 to 1, in three bars: it fills at the car's boostPerSecond while the engine
    /// runs, and a boost spends it a bar a second until it is empty.
    /// </summary>
    public float boost;

    /// <summary>
    /// A ghost replays a recorded race.
    /// </summary>
    public bool isGhost;

    /// <summary>
    /// Index of the race line's point nearest the car.
    /// </summary>
    public int lastSplineIndex;

    public event Action OnBoostStart;

    /// <summary>
    /// Seconds between two poses of a recorded run.
    /// </summary>
    public const float GhostInterval = 0.1f;

    TireController[] tires = new TireController[0];
    float speed;
    bool wasBoosting;
    bool bot;
    float botDifficulty;

    // The car's place on the starting grid, where a restart puts it back.
    Vector3 startPosition;
    Quaternion startRotation;

    // The run recorded (the player's car) or replayed (a ghost): x, y, z and heading of each pose,
    // ghostInterval seconds apart from the race start; ghostTime is the run's clock.
    List<float> ghostPoses = new List<float>();
    float ghostInterval = GhostInterval;
    float ghostTime;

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
    /// A restart stops the car on its place on the grid, its boost tank empty.
    /// </summary>
    void OnResetGame()
    {
        engineRunning = false;
        speed = 0;
        carRigidBody.velocity = Vector3.zero;
        transform.position = startPosition;
        transform.rotation = startRotation;
        ghostTime = 0;
        boost = 0;
        boosting = false;
    }

    void FixedUpdate()
    {
        // OnBoostStart fires on the step the boost turns on.
        if (boosting && !wasBoosting)
        {
            if (OnBoostStart != null)
            {
                OnBoostStart();
            }
            // The race counts the player's boosts for its result.
            if (IsPlayer() && Race.Instance != null)
            {
                Race.Instance.NitroUsage++;
            }
        }
        wasBoosting = boosting;
        UpdateBoost();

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

        if (isGhost)
        {
            ReplayGhost();
            return;
        }
        RecordGhost();

        if (IsDrivenElsewhere())
        {
            // A bot taken over goes on at the speed its received states gave it.
            speed = velocityMagnitude;
        }
        else if (engineRunning)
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

    /// <summary>
    /// Fills or spends the boost tank; a bot boosts as soon as a bar is full.
    /// </summary>
    void UpdateBoost()
    {
        // A car driven by another device boosts as its received states say.
        if (!engineRunning || IsDrivenElsewhere())
        {
            return;
        }
        if (boosting)
        {
            boost = Mathf.Max(0, boost - Time.fixedDeltaTime / 3);
            boosting = boost > 0;
        }
        else
        {
            boost = Mathf.Min(1, boost + upgradeLevels.boostPerSecond * Time.fixedDeltaTime);
            boosting = bot && boost >= 1f / 3;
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

    /// <summary>
    /// Whether another device drives this car: a remote player's, or a bot while this device is
    /// not the master. Its received states move it.
    /// </summary>
    public bool IsDrivenElsewhere()
    {
        return player != null && !player.IsLocal;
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
        data["ghost"] = GetGhost();
        data["upgrades"] = Convert.ToBase64String(upgradeLevels.Serialize());
        return data;
    }

    /// <summary>
    /// The recorded run: its pose interval in seconds and its poses, four numbers each.
    /// </summary>
    JsonObject GetGhost()
    {
        JsonArray poses = new JsonArray();
        poses.AddRange(ghostPoses.ConvertAll(value => (object)value));
        JsonObject ghost = new JsonObject();
        ghost["interval"] = ghostInterval;
        ghost["poses"] = poses;
        return ghost;
    }

    /// <summary>
    /// While the player's car races, until its last lap is done, it takes a pose every
    /// GhostInterval seconds of its race time, the first at the start; a restart begins anew.
    /// </summary>
    void RecordGhost()
    {
        if (!engineRunning || !IsPlayer() || lapCheck.CurrentLap >= GameManager.Instance.Settings.LapCount)
        {
            return;
        }
        if (ghostTime == 0)
        {
            ghostPoses.Clear();
        }
        // A small margin keeps the steps' summed time from skipping a pose.
        if (ghostTime + 0.001f >= ghostPoses.Count / 4 * ghostInterval)
        {
            ghostPoses.AddRange(new[] { transform.position.x, transform.position.y, transform.position.z, transform.rotation.eulerAngles.y });
        }
        ghostTime += Time.fixedDeltaTime;
    }

    /// <summary>
    /// Makes this car the score's ghost: the score's car with its upgrades, standing at the first
    /// pose of the score's run until the race starts. Its tires only probe the ground (no force)
    /// and its laps are not counted.
    /// </summary>
    public void SetGhost(Highscore score)
    {
        isGhost = true;
        storedCar = CarManager.Instance.FindCar(score.filterData);
        upgradeLevels = CarProperties.Values.DeSerialize(Convert.FromBase64String(score.metadata.upgrades));
        ghostInterval = score.metadata.ghost.GetFloat("interval", GhostInterval);
        ghostPoses = score.metadata.ghost.GetArray("poses").ConvertAll(value => Convert.ToSingle(value));
        foreach (TireController tire in tires)
        {
            tire.enabled = false;
        }
        lapCheck.enabled = false;
        SetGhostPose(0, 0);
        startPosition = transform.position;
        startRotation = transform.rotation;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Once the race starts a ghost follows its run's poses, between two poses by the share of
    /// the interval passed; when the run is over it stays at the last pose, and a race that only
    /// watches the ghost ends.
    /// </summary>
    void ReplayGhost()
    {
        if (!engineRunning)
        {
            return;
        }
        int last = ghostPoses.Count / 4 - 1;
        float at = ghostTime / ghostInterval;
        int pose = Mathf.Min((int)at, last);
        Vector3 from = transform.position;
        SetGhostPose(pose, at - pose);
        carRigidBody.velocity = (transform.position - from) / Time.fixedDeltaTime;
        foreach (TireController tire in tires)
        {
            tire.DoGhostTireUpdate();
        }
        ghostTime += Time.fixedDeltaTime;
        if (at >= last && GameManager.Instance.Settings.GhostViewMode)
        {
            Race.Instance.FinishRace();
        }
    }

    /// <summary>
    /// Puts the car at the recorded pose, or the share t of the way to the next one.
    /// </summary>
    void SetGhostPose(int pose, float t)
    {
        int next = 4 * Mathf.Min(pose + 1, ghostPoses.Count / 4 - 1);
        int i = 4 * pose;
        transform.position = Vector3.Lerp(new Vector3(ghostPoses[i], ghostPoses[i + 1], ghostPoses[i + 2]), new Vector3(ghostPoses[next], ghostPoses[next + 1], ghostPoses[next + 2]), t);
        transform.rotation = Quaternion.Slerp(Quaternion.Euler(0, ghostPoses[i + 3], 0), Quaternion.Euler(0, ghostPoses[next + 3], 0), t);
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
