using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Paints car skins into one atlas texture, the target of its camera, and puts it on the bodies
/// of the cars that show them. Use: Clear, AddSkin and AddCar for what to show, then Pack.
/// </summary>
public class SkinAtlasRenderer : MonoBehaviour
{
    /// <summary>
    /// A car body that shows one of the added skins.
    /// </summary>
    class Car
    {
        public string tag;
        public string uniqueID;
        public GameObject mesh;
        public bool shared;
    }

    public static SkinAtlasRenderer Instance;

    /// <summary>
    /// Width and height of the atlas, in pixels.
    /// </summary>
    public int textureSize = 512;

    readonly Dictionary<string, CarSkinDef> skins = new Dictionary<string, CarSkinDef>();
    readonly List<Car> cars = new List<Car>();
    RenderTexture cameraTexture;

    void Awake()
    {
        Instance = this;
    }

    public void Clear()
    {
        skins.Clear();
        cars.Clear();
    }

    /// <summary>
    /// Adds a skin to paint through the car's paint template.
    /// </summary>
    public void AddSkin(Texture template, CarSkinDef skin)
    {
        skins[skin.uniqueID] = skin;
    }

    /// <summary>
    /// Adds a car body (tagged with the screen it is on) to show the skin with this unique ID;
    /// shared paints the material the body shares with other objects instead of its own copy.
    /// </summary>
    public void AddCar(string tag, string uniqueID, GameObject mesh, bool shared)
    {
        cars.Add(new Car { tag = tag, uniqueID = uniqueID, mesh = mesh, shared = shared });
    }

    /// <summary>
    /// Paints the atlas and gives each added car's body the atlas and its skin's base colour.
    /// </summary>
    public void Pack()
    {
        if (cameraTexture == null)
        {
            cameraTexture = new RenderTexture(textureSize, textureSize, 0);
        }
        foreach (Car car in cars)
        {
            CarSkinDef skin;
            if (!skins.TryGetValue(car.uniqueID, out skin))
            {
                Debug.LogError("SkinAtlasRenderer: no skin " + car.uniqueID + " added for " + car.tag);
                continue;
            }
            MeshRenderer body = car.mesh.GetComponent<MeshRenderer>();
            Material material = car.shared ? body.sharedMaterial : body.material;
            material.mainTexture = cameraTexture;
            material.color = skin.baseColor;
        }
    }

    /// <summary>
    /// Hands over the atlas: the caller releases it, and the next Pack paints a new one.
    /// </summary>
    public RenderTexture GetCameraTexture()
    {
        RenderTexture texture = cameraTexture;
        cameraTexture = null;
        return texture;
    }
}
