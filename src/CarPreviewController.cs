/*
 * Shows one car model on a turntable. It makes a rotating pivot under carRoot, loads the car's
 * garage prefab from Resources and applies a skin through SkinAtlasRenderer. Each OnEnable, and
 * each popup close while shown, rebuilds the selected car when ShowSelectedCar is set. Reward mode
 * also renders the car into a camera texture.
 */
using UnityEngine;
using U2;


public class CarPreviewController : MonoBehaviour
{
	public Transform carRoot;
	public bool highPolyTires;
	public 	Material tireMaterial;

	/// <summary>
	/// Pivot made on first use by InstantiateCar. Update turns it, and each car instance is
	/// parented to it.
	/// </summary>
	private Transform carRotate;
	private Transform previewCar;

	public float rotateValue = 0;

	StoredCar car;
	public 	RenderTexture CarTexture;
	
	public bool ShowSelectedCar = true;

	public bool rotate =true;

	private int selectedSkin = -1;

	public int RewardLayer = 9;
	
	void Start(){
		// Subscribed in Start and removed in OnDestroy, so the handler lasts as long as the
		// component.
		PopupController.OnPopupClosed += OnPopupClosed;
	}
	/// <summary>
	/// Also releases the render texture so it doesn't outlive the preview.
	/// </summary>
	void OnDestroy(){
		PopupController.OnPopupClosed -= OnPopupClosed;
		if(CarTexture != null)
			{CarTexture.Release();}
	}
	
	public void OnPopupClosed(){
		// A popup may have changed the selected car or skin, so the preview is rebuilt, but only
		// while this object is shown and enabled.
		if(gameObject.activeInHierarchy && enabled){
			Debug.Log("update car preview after popup");
			OnEnable();
		}
	}
	
	void OnEnable(){
		if(ShowSelectedCar)
			UpdateCar(CarManager.Instance.GetSelectedCar().prefabName, CarManager.Instance.GetSelectedCar().GetSelectedSkinIndex());
	}
	public void SetFixedRotation(float rotation){
		rotate = false;
		this.rotateValue = rotation;
	}
	
	void Update(){
		if(carRotate != null){
			if(rotate){
				// Spins at 80 degrees per second around Y, scaled by frame time.
				carRotate.Rotate(new Vector3(0, 80, 0) * Time.deltaTime);
			}
			else{
				// With rotation off, the pivot is held at the fixed angle every frame.
				carRotate.localRotation = Quaternion.Euler(new Vector3(0, rotateValue, 0));
			}
		}
	}

	/// <summary>
	/// Updates the car model in the preview
	/// </summary>
	/// <param name="carName">Car name.</param>
	/// <param name="skinID">Skin ID.</param>
	public void UpdateCar(string carName, int skinID){
		InstantiateCar(carName, skinID);
	}
	
	public void InstantiateCar(string carName, int skinID, bool reward = false){
		if(carRotate == null){
			var rot = new GameObject();
			rot.transform.SetParent(carRoot, false);
			rot.transform.localPosition = Vector3.zero;
			rot.transform.localScale = Vector3.one;
			rot.transform.localRotation = Quaternion.identity;
			carRotate = rot.transform;
			// A pivot made while rotation is off starts at the fixed angle right away.
			if(!rotate){
				carRotate.localRotation = Quaternion.Euler(new Vector3(0, rotateValue, 0));
			}
		}
		var carD = CarManager.Instance.FindCar(carName);

		// 消除之前的车子
		if (previewCar != null)
		{
			Destroy(previewCar.gameObject);
		}
		// 构造车子部件
		var garageCarPath = "Cars_garage/" + carD.prefabName + "_garage";
		var garageCarAsset = Resources.Load<GameObject>(garageCarPath);
		var garageCar = Object.Instantiate(garageCarAsset);
		garageCar.GetComponent<GarageCar>().carLights.SetActive(false);
		var whellOffset = 0f;
		var wheelxxx = 0f;
		
		// Both offsets are zero, so the car sits at local (0, -0.57, 0).
		var localPos = new Vector3(0, -whellOffset + wheelxxx * 2 - 0.57f, 0);//车子和天线  车子轮子改坐标位置
		var localEuler = new Vector3(0, 140, 0);
		selectedSkin = skinID;

        garageCar.transform.SetParent(carRotate, false);
		garageCar.transform.localPosition = localPos;
		garageCar.transform.localRotation = Quaternion.Euler(localEuler);

        // Only active children are returned, so the car lights switched off above keep their
        // layer.
        var carTransforms = garageCar.GetComponentsInChildren<Transform>(false);
        foreach (var carTransform in carTransforms)
        {
            carTransform.gameObject.layer = LayerHelper.playerLayer;
        }
        previewCar = garageCar.transform;

        // 取得配置
        car = carD;
        var skinD = carD.GetSkin(skinID);
        if (null != skinD)
        {
            var uid = skinD.uniqueID;
            SkinAtlasRenderer.Instance.Clear();
            SkinAtlasRenderer.Instance.AddSkin(carD.carSkin, skinD);
            SkinAtlasRenderer.Instance.AddCar("carPreview", uid, garageCar.GetComponent<GarageCar>().carMesh.gameObject, false);
            // Reward mode moves this object's hierarchy to RewardLayer and releases any earlier
            // texture before replacing it. It then puts the atlas camera texture on the car body.
            if (!reward)
            {
                SkinAtlasRenderer.Instance.Pack();

            }
            else
            {
                U2.Utils.SetAllChildrenLayer(gameObject, RewardLayer);
                SkinAtlasRenderer.Instance.Pack();
                if (CarTexture != null)
                {
                    CarTexture.Release();
                    CarTexture = null;
                }
				CarTexture = SkinAtlasRenderer.Instance.GetCameraTexture();
                var carPreview = garageCar.GetComponent<GarageCar>();
                carPreview.carMesh.GetComponent<MeshRenderer>().material.mainTexture = CarTexture;
            }

        }
        else
        {
            Debug.LogError("carPreview:Skin null");
        }
    }

}
