using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The garage model of a car: the parts the garage screens paint, light and swap materials on.
/// </summary>
public class GarageCar : MonoBehaviour
{
    /// <summary>
    /// A wheel of the model: its tire and its rim, which is drawn in the car's colours.
    /// </summary>
    [Serializable]
    public class Tire
    {
        public MeshRenderer tire;
        public MeshRenderer rim;

        public void UpdateMaterials(Material tireMaterial, Material rimMaterial)
        {
            tire.material = tireMaterial;
            rim.material = rimMaterial;
        }
    }

    /// <summary>
    /// The body, which carries the skin.
    /// </summary>
    public GameObject carMesh;
    public GameObject carWindows;
    public GameObject carLights;
    public List<Tire> tireControllers = new List<Tire>();
}
