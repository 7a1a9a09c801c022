/*
 * Records the world position and rotation of each direct child on Awake, and RestoreObjects puts
 * every recorded child back to those values. Instance points at the most recently woken copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class DynamicObjects : MonoBehaviour
    {

        public class SavedPosition
        {
            public Vector3 Position;
            public Quaternion Orientation;
        }

        Dictionary<Transform, SavedPosition> RestoredObjects = new Dictionary<Transform, SavedPosition>();

        public static DynamicObjects Instance;

        void Awake()
        {
            Instance = this;
            // Only children present at Awake are recorded, so children added later are not
            // restored.
            foreach (Transform t in transform)
                RestoredObjects.Add(t, new SavedPosition() { Position = t.position, Orientation = t.rotation });
        }

        public void RestoreObjects()
        {
            foreach (KeyValuePair<Transform, SavedPosition> kvp in RestoredObjects)
            {
                kvp.Key.position = kvp.Value.Position;
                kvp.Key.rotation = kvp.Value.Orientation;
            }
        }

    }
