/*
 * Renders this object's camera into a texture sized to the target RectTransform's on-screen pixel
 * area, and shows that texture on the target's RawImage. Awake resolves the target and the camera.
 * LateUpdate calls Init every frame until the area measures at least 4 pixels each way, and Init
 * then calls CreateTexture. OnDestroy releases the texture.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Camera))]
public class RenderImageRaw : MonoBehaviour {

    public Canvas canvas;
    Camera camera;
    RectTransform m_rectTransform;
    RenderTexture m_renderTexture;
    public GameObject target;
    bool init = false;
    bool staticRender = false;

    /// <summary>
    /// Switches to render-once mode. Clearing init makes the next LateUpdate rebuild the texture
    /// with the camera enabled, and the LateUpdate after that turns the camera off, so the texture
    /// keeps its last frame.
    /// </summary>
    public void SetStaticRender() {
        if (camera != null) {
            camera.enabled = true;
        }
        init = false;
        staticRender = true;
    }

    public void Awake() {
        if (target == null) {
            target = this.gameObject;
        }

        camera = GetComponent<Camera>();
        m_rectTransform = target.GetComponent<RectTransform>();
    }

    void Init() {
        // Layout is forced up to date so the corners measured below match the current frame. A
        // rect under 4 pixels on either side is skipped, and init stays false so the next frame
        // retries.
        Canvas.ForceUpdateCanvases();
        var screenRect = GetScreenRect(m_rectTransform);

        if (screenRect.width >= 4 && screenRect.height >= 4) {
           CreateTexture(screenRect);
            init = true;
        }
    }

    protected void OnEnable() {
        if (init) {
            camera.enabled = true;
        }
    }

    public void OnDestroy() {
        if (m_renderTexture != null) {
            camera.targetTexture = null;
            m_renderTexture.Release();
            DestroyImmediate(m_renderTexture);
        }
        m_renderTexture = null;
        init = false;
    }

    void LateUpdate() {
        if (init && staticRender) {
            camera.enabled = false;
        }
        if (!init) {
            Init();
        }
    }


    void CreateTexture(Rect screenRect) {
        //Always destroy to ensure the texture is the correct size
        if (m_renderTexture != null) {
            camera.targetTexture = null;
            m_renderTexture.Release();
            DestroyImmediate(m_renderTexture);
        }

        camera.enabled = true;
        // The size comes from the truncated screen rect, so 300.7 by 200.2 gives 300 by 200, with
        // a 24-bit depth buffer. The camera viewport is reset to fill the whole texture, and the
        // target must carry a RawImage.
        m_renderTexture = new RenderTexture((int)screenRect.width, (int)screenRect.height, 24);
        m_renderTexture.hideFlags = HideFlags.DontSave;
        camera.targetTexture = m_renderTexture;
        camera.rect = new Rect(0, 0, 1, 1);
        target.GetComponent<RawImage>().texture = m_renderTexture;
    }


    /// <summary>
    /// Projects the four world corners to screen pixels and returns their bounding box. For an
    /// overlay canvas the camera stays null, so world positions are read as screen positions.
    /// Corners at x 100 and 400 and y 50 and 250 give Rect(100, 50, 300, 200). A parent canvas
    /// found here is cached in the canvas field.
    /// </summary>
    Rect GetScreenRect(RectTransform rectTransform) {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        var xmin = Mathf.Infinity;
        var xmax = -Mathf.Infinity;
        var ymin = Mathf.Infinity;
        var ymax = -Mathf.Infinity;
        Camera cam = null;
        if (canvas == null) { canvas = this.GetComponentInParent<Canvas>(); }
        if (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay) {
            cam = canvas.worldCamera;
        }

        for (var i = 0; i < 4; i++) {
            var screenCoord = RectTransformUtility.WorldToScreenPoint(cam, corners[i]);

            if (screenCoord.x < xmin) {
                xmin = screenCoord.x;
            }
            if (screenCoord.x > xmax) {
                xmax = screenCoord.x;
            }
            if (screenCoord.y < ymin) {
                ymin = screenCoord.y;
            }
            if (screenCoord.y > ymax) {
                ymax = screenCoord.y;
            }
        }

        return new Rect(
            xmin,
            ymin,
            xmax - xmin,
            ymax - ymin);
    }
}
