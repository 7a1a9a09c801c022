/*
 * Plays the car unlock celebration. On enable it consumes the unlocked car id from CarManager,
 * shows that car and starts the Animator clip. It then queues staggered UI slides and sounds on
 * the ActionHandler. Each frame after animation, the car is pinned to an animated transform. The
 * OK button fades out and opens the garage.
 */
using UnityEngine;
using I2.Loc;
using DG.Tweening;
using VallaNex;
using UnityEngine.UI;
using SimpleJson;

public class CarUnlockAnimationMenuController : BaseMenuController
{
    public CarSelectorSwap carSelector;

    public Animator carUnlockAnimation;

    public Text carName;

    public RectTransform title;
    public RectTransform logo;
    public RectTransform buttonRoot;



    private int currentCarID;

    public Transform carRoot;

    public Transform carAnimation;

    private Transform unlockCar;
    /// <summary>
    /// Cached in Awake and shared by all timed UI actions; OnOkButton looks it up again with
    /// GetComponent.
    /// </summary>
    private ActionHandler actionHandler;

    private void Awake()
    {
        this.actionHandler = this.GetComponent<ActionHandler>();
    }

    private void OnDestroy()
    {
    }

    void Start()
    {
    }

    void OnEnable()
    {
        Debug.Log("car animation OnEnable");
        MenuStateController.Instance.FadeIn();
        // The id is read before it is reset to 0 further down, so it must be captured first.
        currentCarID = CarManager.Instance.GetUnlockedCarID();
        carSelector.SelectCar(currentCarID);
        carSelector.UpdateCarMenu(currentCarID);
        // LateUpdate uses this transform every frame, so it must be set before the first frame.
        unlockCar = carSelector.GetCarTransform(currentCarID);
        carName.text = I2.Loc.ScriptLocalization.Get(CarManager.Instance.GetCar(currentCarID).carDisplayName);
        StartAnimation();
        // The unlocked id is consumed here so the animation does not replay for the same car; the
        // progress is then saved to the backend.
        CarManager.Instance.SetUnlockedCarID(0);

        CloudPlayerPrefs.Instance.SaveToBackend();

        LevelManager.Instance.checkShowRate(currentCarID);
    }

    public void OnDisable()
    {
    }
    public void StartAnimation()
    {
        // Restarts the clip from time 0 on every layer, even if it already played.
        carUnlockAnimation.Play("carUnlockAnimation", -1, 0.0f);
        StartUIAnimation();
    }

    public void StartUIAnimation()
    {

        // Pending actions are cleared so reopening the menu does not stack a second set of slides
        // and sounds.
        this.actionHandler.ClearActions();

        // Each element is first placed off screen, then slid in. The title enters at 1.5 s from y
        // 300 to -100; the logo and buttons enter at 6 s. Each slide lasts 0.5 s.
        this.title.anchoredPosition = new Vector2(0, 300);
        ActionExtensions.MoveTo(ActionExtensions.Delay(this.actionHandler, 1.5f), this.title.gameObject, new Vector3(0, 300, 0), new Vector3(0, -100, 0), 0.5f, Easing.EasingType.SINE_OUT);

        this.logo.anchoredPosition = new Vector2(500, 0);
        ActionExtensions.MoveTo(ActionExtensions.Delay(this.actionHandler, 6f), this.logo.gameObject, new Vector3(500, 0, 0), new Vector3(0, 0, 0), 0.5f, Easing.EasingType.SINE_OUT);

        this.buttonRoot.anchoredPosition = new Vector2(0, -300);
        ActionExtensions.MoveTo(ActionExtensions.Delay(this.actionHandler, 6f), this.buttonRoot.gameObject, new Vector3(0, -300, 0), new Vector3(0, 0, 0), 0.5f, Easing.EasingType.SINE_OUT);

        ActionExtensions.Func(ActionExtensions.Delay(this.actionHandler, 0.1f), this.gameObject, (go) =>
        {
            SoundManager.Instance.PlaySound("CAR_UNLOCK");
        });

        ActionExtensions.Func(ActionExtensions.Delay(this.actionHandler, 2f), this.gameObject, (go) =>
        {
            SoundManager.Instance.PlaySound("LEVEL_UP");
        });

    }

    public void OnOkButton()
    {
        MenuStateController.Instance.FadeOut();
        // The garage opens 0.5 s later, giving the fade-out time to run.
        ActionExtensions.Func(ActionExtensions.Delay(this.GetComponent<ActionHandler>(), 0.5f), this.gameObject, (go) =>
        {
            MenuStateController.Instance.OpenMenu(MenuState.GARAGE);
        });
    }

    private void LateUpdate()
    {
        // Runs after the Animator updates, so the shown car copies the animated pose every frame.
        this.unlockCar.transform.position = this.carAnimation.position;
        this.unlockCar.transform.rotation = this.carAnimation.rotation;
    }
}
