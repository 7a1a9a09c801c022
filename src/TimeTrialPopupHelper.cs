/*
 * Shows a time trial highscore and starts a ghost race from it, either racing against the ghost or
 * watching it.
 */
using UnityEngine;
using TMPro;

public class TimeTrialPopupHelper : MonoBehaviour {
    public CarPreviewController carPreview;
    public TextMeshProUGUI time;

	Highscore score;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// The car is found from the score's filter data, and the score's skin is mapped to a skin id
	/// on that stored car.
	/// </summary>
	public void SetInfo(Highscore score, string time){
		this.score = score;
        this.time.text = time;

        carPreview.SetFixedRotation(80);
        StoredCar filterCar = CarManager.Instance.FindCar(score.filterData);
        carPreview.UpdateCar(filterCar.prefabName, filterCar.GetSkinId(score.skin));
        carPreview.GetComponent<RenderImageRaw>().SetStaticRender();
    }

	public void OnRaceButton(){
		// If the metadata, ghost or upgrades are missing, they are fetched first, and the popup is
		// then hidden and loading forced before the ghost starts. When they are all present, the
		// ghost starts directly without hiding the popup.
		if (score.metadata == null || score.metadata.ghost == null || score.metadata.upgrades == null) {
			score.FetchMetadata (delegate(Highscore.Metadata meta) {
				PopupController.Instance.Hide ();
				MenuStateController.Instance.ForceLoading ();
				GameManager.Ghost (score, false);
			});
		} else {
			GameManager.Ghost (score, false);
		}
    }

	public void OnWatchButton(){
		if (score.metadata == null || score.metadata.ghost == null || score.metadata.upgrades == null) {
			score.FetchMetadata (delegate(Highscore.Metadata meta) {
				PopupController.Instance.Hide ();
				MenuStateController.Instance.ForceLoading ();
				GameManager.Ghost (score, true);
			});
		} else {
			GameManager.Ghost (score, true);
		}
    }
}
