/*
 * Drives the garage's 3D car. It keeps one loaded model per car id, shows only the current one,
 * and applies skins, locked or normal materials and the shadow target. SelectCar must run before
 * the other calls for a new id, because it sets currentCar, the prefab name that GetGarageCarById
 * loads from. UpdateCarMenu fills the stat bars and picks materials and menu state from the menu
 * state and the car's part count. The previous and next buttons chain SelectCar, TrySelectCar and
 * UpdateCarMenu.
 */
using UnityEngine;
using System.Collections.Generic;
using U2;
using DynamicShadowProjector;
public class CarSelectorSwap : MonoBehaviour {
	public Color normalColor;
	public Color lockColor;
	public Transform carRoot;
	public Transform carAnimation;
	public UnityEngine.UI.Text carName;

	public StatsItem speedBar;
	public StatsItem accelerationBar;
	public StatsItem handlingBar;
	public StatsItem nitroBar;
	public StatsItem offroadBar;

	public CarUnlockMenuController carUnlock;
	public Material tireMaterial;
	public Material windowMaterial;
	public Material colorMaterial;
	public Material carLockMaterial;
	public Material tireLockMaterial;
	public Material vertexLockMaterial;
	public Material windowLockMaterial;
	/// <summary>
	/// Prefab name of the current car. GetGarageCarById builds the resource path from it, not from
	/// the id it is given.
	/// </summary>
	private string currentCar;
	public GarageController garage;
	public DynamicShadowProjector.DrawTargetObject shadowRenderer;

	/// <summary>
	/// Set only by UpdateCarMenu, so it is null before that method's first call.
	/// </summary>
	StoredCar selectedCar;
	int currentCarID;
	
	/// <summary>
	/// Loaded models by car id. Switching cars or disabling hides them but never destroys them.
	/// </summary>
	Dictionary<int, GarageCar> cars = new Dictionary<int, GarageCar>();

    void Awake() {
    }
	
	public void OnDisable(){
		foreach(KeyValuePair<int, GarageCar> item in cars)
			{item.Value.gameObject.SetActive(false);}
	}
	
	public void OnEnable(){
		Debug.Log("car selector OnEnable");
		// Restores the last viewed car on enable.
		currentCar = CarManager.Instance.GetPreviousCar().prefabName;
		currentCarID = CarManager.Instance.GetPreviousCarID();
		SelectCar(CarManager.Instance.GetPreviousCarID());
	}
	/// <summary>
	/// Loads the car if needed, then hides every other cached model.
	/// </summary>
	public void ShowCarAndHideOther(int carID){
		var carToShow = GetGarageCarById(carID);
		if(null != carToShow){
			carToShow.gameObject.SetActive(true);
			foreach(KeyValuePair<int, GarageCar> item in cars)
			{
				if(carToShow != item.Value)
				{
					item.Value.gameObject.SetActive(false);
				}
			}
		}
	}

	public void ShowCar(int carID){
	}

    public GarageCar GetGarageCarById(int carID){
        // A missing id loads "Cars_garage/" + currentCar + "_garage" and caches it under that id.
        var isLoaded = cars.ContainsKey(carID);
        if (!isLoaded){
            string carShowName = currentCar + "_garage";
            var garageCar = Resources.Load<GameObject>("Cars_garage/" + carShowName);
            var instance = Object.Instantiate<GameObject>(garageCar);

			if(null != instance){
                instance.transform.SetParent(carRoot, false);
                instance.transform.localPosition = new Vector3(0, 0, 0);
                instance.transform.localRotation = Quaternion.Euler(new Vector3(0, 140, 0));
                cars.Add(carID, instance.GetComponent<GarageCar>());
            }else{
                Debug.LogError("错误的车索引 :" + carID);
			}
        }
        return cars[carID];
    }

    public Transform GetCarTransform(int carID){
		return GetGarageCarById(carID).transform;
	}
	
	/// <summary>
	/// Gives the current model a locked look. The body's texture is copied onto the lock material
	/// so the skin still shows through, then windows, tires and shadow colour switch to the lock
	/// versions.
	/// </summary>
	public void SetLockedMaterials(){
		GarageCar car = GetGarageCarById(currentCarID);
		MeshRenderer body = car.carMesh.GetComponent<MeshRenderer>();
		
		carLockMaterial.mainTexture = body.material.mainTexture;
		body.material = carLockMaterial;
		car.carWindows.GetComponent<MeshRenderer>().material = windowLockMaterial;
		for(int i = 0; i < car.tireControllers.Count; ++i){
			car.tireControllers[i].UpdateMaterials(tireLockMaterial, vertexLockMaterial);
		}
		shadowRenderer.GetComponent<ShadowTextureRenderer>().shadowColor = lockColor;
	}
	
	/// <summary>
	/// Restores windows, tires and shadow colour. The body material is not changed here.
	/// </summary>
	public void SetNormalMaterials(){
		GarageCar car = GetGarageCarById(currentCarID);

        shadowRenderer.GetComponent<ShadowTextureRenderer>().shadowColor = normalColor;
		car.carWindows.GetComponent<MeshRenderer>().material = windowMaterial;
		for(int i = 0; i < car.tireControllers.Count; ++i){
			car.tireControllers[i].UpdateMaterials(tireMaterial, colorMaterial);
		}
	}

	/// <summary>
	/// Undoes the world placement written in LateUpdate. Does nothing if the car isn't loaded.
	/// </summary>
	public void ResetCarTransform(){
		GarageCar car = null;
		
		if(cars.TryGetValue(currentCarID, out car)){
			car.transform.localPosition = Vector3.zero;
			car.transform.localRotation = Quaternion.Euler(new Vector3(0, 140, 0));
		}
	}

	public void SelectCar(int carID){
		// Clamping stops navigation at the ends. With 6 cars, Next from id 5 asks for 6 and stays
		// on 5, and Previous from 0 stays on 0.
		carID = Mathf.Clamp(carID, 0, CarManager.Instance.Cars.Count - 1);
		Debug.Log("select car: "+carID +":"+ CarManager.Instance.GetCar(carID).prefabName);
		currentCarID = carID;
		// Must be set before ShowCarAndHideOther, which may load the model by this name.
		currentCar = CarManager.Instance.GetCar(carID).prefabName;
		ShowCarAndHideOther(carID);
        shadowRenderer.target = GetCarTransform(carID);//结算阴影
		// Saved so OnEnable reopens on this car.
		CarManager.Instance.SetPreviousCar(currentCar);
	}
	public void UpdateSkin(){
		UpdateSkin(null);
	}
	/// <summary>
	/// A null skin means the car's currently selected skin. The atlas is cleared and repacked for
	/// this car only.
	/// </summary>
	public void UpdateSkin(CarSkinDef skin){
		var storedCar = CarManager.Instance.GetCar(currentCarID);
		if (null == storedCar) return;

		var car = GetGarageCarById(currentCarID);
		if (null == car) return;

		if (null == skin)
		{
			skin = storedCar.GetSelectedSkin();
		}
		if (null != skin)
		{
			var uid = skin.uniqueID;
			SkinAtlasRenderer.Instance.Clear();
			SkinAtlasRenderer.Instance.AddSkin(storedCar.carSkin, skin);
			SkinAtlasRenderer.Instance.AddCar("carSelector", uid, car.carMesh.gameObject, false);

			SkinAtlasRenderer.Instance.Pack();
			Debug.Log("car skin: " + uid);

		}
		else
		{
			Debug.LogError("selectorSwap:Skin null!");
		}
		
		// The shared window material loses its texture and is reassigned with the normal tire
		// materials, undoing any lock look on windows and tires.
		windowMaterial.mainTexture = null;
		
		car.carWindows.GetComponent<MeshRenderer>().material = windowMaterial;
		for(int i = 0; i < car.tireControllers.Count; ++i){
			car.tireControllers[i].UpdateMaterials(tireMaterial, colorMaterial);
		}
	}

	void LateUpdate(){
		// While the unlock animation plays, the model copies carAnimation's world transform every
		// frame. The current car must already be loaded.
		if(MenuStateController.Instance.GetMenuState() == MenuState.CAR_UNLOCK){
			var currentCar = cars[currentCarID];
			
			currentCar.transform.position = carAnimation.position;
			currentCar.transform.rotation = carAnimation.rotation;
		}
	}
	
	public StoredCar GetSelectedCar(){
		return selectedCar;
	}

	/// <summary>
	/// A car counts as owned with 5 or more parts. Only then does it become CarManager's selected
	/// car, and the return value says whether that happened.
	/// </summary>
	public bool TrySelectCar(){
		var carItem = CarManager.Instance.GetCar(currentCarID);
		var parts = CarManager.Instance.GetCarParts(currentCar);
		
		if(parts.Count >= 5){
			CarManager.Instance.SelectCar(carItem);
			return true;
		}
		return false;
	}

	public void UpdateCarMenu(int ID){
		selectedCar = CarManager.Instance.GetCar(ID); //汽车基本数值
		ResetCarTransform();
		// All five bars are filled only when speedBar is assigned. Upgrade slots 0 to 4 feed
		// speed, acceleration, handling, nitro and offroad in that order.
		if(speedBar != null){
			speedBar.UpdateStats(
				selectedCar.defaultValues.normalMaxSpeed, 
				selectedCar.maxValues.normalMaxSpeed, 
				CarManager.Instance.GetUpgradeCount(selectedCar.prefabName, 0),
				selectedCar.speedCount
			);
			
			accelerationBar.UpdateStats(
				selectedCar.defaultValues.acceleration, 
				selectedCar.maxValues.acceleration, 
				CarManager.Instance.GetUpgradeCount(selectedCar.prefabName, 1),
				selectedCar.accelerationCount
			);
			
			handlingBar.UpdateStats(
				selectedCar.defaultValues.turnSpeed, 
				selectedCar.maxValues.turnSpeed, 
				CarManager.Instance.GetUpgradeCount(selectedCar.prefabName, 2),
				selectedCar.handlingCount
			);
			
			nitroBar.UpdateStats(
				selectedCar.defaultValues.boostPerSecond, 
				selectedCar.maxValues.boostPerSecond, 
				CarManager.Instance.GetUpgradeCount(selectedCar.prefabName, 3),
				selectedCar.nitroCount
			);
			
			offroadBar.UpdateStats(
				selectedCar.defaultValues.offroad, 
				selectedCar.maxValues.offroad, 
				CarManager.Instance.GetUpgradeCount(selectedCar.prefabName, 4),
				selectedCar.offroadCount
			);
		}
		
		UpdateSkin();

		var currentCarParts = CarManager.Instance.GetCarParts(selectedCar.prefabName);
		
		// CAR_UNLOCK restores normal materials first, and CAR_BUILD then forces the locked look.
		// Otherwise, fewer than 5 parts shows the lock menu, and the parts panel once the player's
		// level reaches the car's required level.
		if(MenuStateController.Instance.GetMenuState() == MenuState.CAR_UNLOCK)
		{
			SetNormalMaterials();
		}
		
		if(MenuStateController.Instance.GetMenuState() == MenuState.CAR_BUILD)
		{
			SetLockedMaterials();
		}
		else if(currentCarParts.Count < 5)
		{
			SetNormalMaterials();
			garage.SetLockMenu();
			
			if(ExperienceManager.Instance.GetExperienceLevel().currentLevel >= selectedCar.requiredLevel){
				carUnlock.UpdateParts(selectedCar.prefabName);
			}
		}else{
			SetNormalMaterials();
			garage.SetNormalMenu();
		}
		
		if(carName != null)
		{
			carName.text = I2.Loc.ScriptLocalization.Get(selectedCar.carDisplayName);
		}
		
        shadowRenderer.GetComponent<ShadowProjectorFollow>().target = GetCarTransform(ID);
        
	}
	
	public string GetCurrentCarName(){
        return I2.Loc.ScriptLocalization.Get(selectedCar.carDisplayName);
	}

	/// <summary>
	/// Previous and Next also try to equip the new car, so browsing onto an owned car selects it.
	/// </summary>
	public void OnPreviousButton(){
		SelectCar(currentCarID - 1);
		TrySelectCar();
		UpdateCarMenu(currentCarID);
	}
	
	public void OnNextButton(){
		SelectCar(currentCarID + 1);
		TrySelectCar();
		UpdateCarMenu(currentCarID);
	}
	
	public void UpdateCurrent(){
		SelectCar(currentCarID);
		UpdateCarMenu(currentCarID);
	}
}
