/*
 * Draws a car's blob shadow. At wake the whole object is destroyed when the shadows setting is
 * "Off". Otherwise Start takes the car's shadow sprite, maps its cell of a 64-pixel grid texture
 * onto the mesh shadow receiver, registers with the parent car and then detaches from it. After
 * that, each LateUpdate places the projector behind the car along a tilted light direction, but
 * only while the car's visibility helper reports it visible.
 */
using UnityEngine;


public class CarShadow : MonoBehaviour
{
    public Transform car;
    public Transform projector;
    public GameObject shadowModel;
    public Transform light;
    private CarVisibilityHelper carVisibility;
    public ArcadeCarController arcadeCar;
    public Renderer shadowRenderer;

    public float projectorDistance = 6f;

    /// <summary>
    /// firstInit and sharedMaterial are static, so one material copy serves every CarShadow, and
    /// FirstInit rebuilds it once Unity reports it destroyed.
    /// </summary>
    static bool firstInit = false;
    static Material sharedMaterial;

    bool visible = false;
    private float alpha = 1.0f;

    bool shadowEnabled = true;

    private Vector3 lightForward;

    void Awake()
    {
        string shadow = SettingsManager.GetString("shadows");
        if( shadow == "Off")
        {
           shadowEnabled = false;
           GameObject.Destroy(this.gameObject);
           return;
        }
    }

    public void FirstInit()
    {
        if (!firstInit || (sharedMaterial == null))
        {
            firstInit = true;
            sharedMaterial = new Material(this.shadowRenderer.sharedMaterial);
       }
    }

    void Start()
    {
        FirstInit();
        Sprite shadowSprite = arcadeCar.storedCar.shadowSprite;
        // Counts the 64-pixel cells across and down the texture. A texture narrower or shorter
        // than 64 gives 0, which is raised to 1 below.
        int widthCount = (shadowSprite.texture.width / 64);
        int heightCount = (shadowSprite.texture.height / 64);

        if (widthCount <= 0)
        {
            Debug.LogError("Width count less than zero");
            widthCount = 1;
        }

        if (heightCount <= 0)
        {
            Debug.LogError("Height count less than zero");
            heightCount = 1;
        }

        // Gives the cell index in row-major order. For a 512-wide texture (widthCount 8) and a
        // rect at x 128, y 64, id = 1*8 + 2 = 10.
        int id = ((int)(shadowSprite.textureRect.y / 64f * widthCount)) + ((int)(shadowSprite.textureRect.x / 64f));
        // Because the material is static, this assignment changes the texture for every shadow
        // renderer that shares it.
        sharedMaterial.mainTexture = shadowSprite.texture;
        shadowRenderer.sharedMaterial = sharedMaterial;
        // Both parent lookups must run before the parent is cleared below, since after that there
        // is no parent car to search.
        GetComponentInParent<ArcadeCarController>().shadow = this;
        carVisibility = GetComponentInParent<CarEffectsController>().visibilityHelper;

        if (null == carVisibility)
        {
            Debug.LogError("CarShadow error ：" + gameObject.transform.name);
        }

        UpdateVisibility();

        transform.parent = null;

        if (SceneReferences.Instance != null)
        {
            light = SceneReferences.Instance.CarShadowLight;
            // Blends 20% of the way from the light direction toward straight down, so the
            // projection leans closer to vertical than the light does.
            lightForward = Vector3.Slerp(light.forward, -Vector3.up, 0.2f);

            FastShadowReceiver.MeshShadowReceiver meshShadow = GetComponent<FastShadowReceiver.MeshShadowReceiver>();
            meshShadow.meshTransform = SceneReferences.Instance.MeshTransform;
            meshShadow.meshTree = SceneReferences.Instance.MeshTree;

            float textureWidth = shadowSprite.texture.width;
            float textureHeight  = shadowSprite.texture.height;
            Rect r = shadowSprite.textureRect;

            meshShadow.uvRect = new Rect(r.x / textureWidth ,r.y/ textureHeight ,r.width / textureWidth,r.height / textureHeight);
            meshShadow.uvID = id;
            meshShadow.uvWidthCount = widthCount;
            meshShadow.uvHeightCount = heightCount;
        }
    }

    public void UpdateVisibility()
    {
        this.visible = IsVisible();
        this.GetComponent<MeshRenderer>().enabled = visible;
    }

    public bool IsVisible()
    {
        if (this.carVisibility == null)
        {
            return true;
        }
        return this.carVisibility.IsVisible();
    }

    public void SetAlpha(float a)
    {
        alpha = a;
        var c = shadowRenderer.material.color;
        // 0.36 is the opacity at full alpha, so SetAlpha(0.5) gives 0.18.
        c.a = 0.36f * a;
        shadowRenderer.material.color = c;
    }

    void Update()
    {
    }

    void LateUpdate()
    {
        if(!shadowEnabled)
        {
            return;
        }

        if(null !=carVisibility  && (visible != carVisibility.IsVisible()))
        {
            UpdateVisibility();
        }

        if (visible)
        {
            // The projector sits projectorDistance back along the light direction and looks along
            // it. It uses the car's forward as its up, so the sprite turns with the car.
            projector.position = car.position - lightForward * projectorDistance;
            projector.rotation = Quaternion.LookRotation(lightForward, car.forward);
        }
    }
}
