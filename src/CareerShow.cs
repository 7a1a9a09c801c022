/*
 * Animates one map card in the matchmaking display, either as the selected map or as an unselected
 * card. Awake copies tuning values from the linked MatchMakingController, and SetInfo fills the
 * card from a Level and starts the tweens. The selected card stays opaque near the centre and
 * scales from a start size to an end size. Other cards appear at a random spot, drift up, fade in,
 * hold, then fade and shrink out. animatioinFinish turns true when the final scale tween
 * completes.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

#pragma warning disable

public  class CareerShow : MonoBehaviour
{
    public MatchMakingController matchMakingController;
    /// <summary>
    /// Cleared at the start of each animation and set by OnComplete, so callers can poll it to know
    /// when the card is done.
    /// </summary>
    public bool animatioinFinish;
    public Image bgImage;
    public TextMeshProUGUI levelName;
    public Image countryImage;
    public Image lightImage;
    private bool _isSelected;
    private float _mapNormalMoveUpDistance = 0;
    private float _mapNormalMoveUpTime = 0;
    private Ease _mapNormalAppearEase = Ease.Linear;

    private float _mapNormalAppearTime = 0;
    private float _mapNormalShowTime = 0;
    private float _mapNormalDisappearTime = 0;
    private Vector3 _mapNormalDisappearScale;
    private Vector3 _mapSelectedScaleStart;
    private Vector3 _mapSelectedScaleEnd;
    private float _mapSelectedAnimationTime = 0;
    private float _mapSelectedLightTime = 0;

    void Awake()
    {
        // matchMakingController must be assigned before Awake, because every tuning field is read
        // from it here.
        _mapNormalMoveUpDistance = matchMakingController.mapNormalMoveUpDistance;
        _mapNormalMoveUpTime = matchMakingController.mapNormalMoveUpTime;
        _mapNormalAppearEase = matchMakingController.mapNormalAppearEase;

        _mapNormalAppearTime = matchMakingController.mapNormalAppearTime;
        _mapNormalShowTime = matchMakingController.mapNormalShowTime;
        _mapNormalDisappearTime = matchMakingController.mapNormalDisappearTime;
        _mapNormalDisappearScale = matchMakingController.mapNormalDisappearScale;
        _mapSelectedScaleStart = matchMakingController.mapSelectedScaleStart;
        _mapSelectedScaleEnd = matchMakingController.mapSelectedScaleEnd;
        _mapSelectedAnimationTime = matchMakingController.mapSelectedAnimationTime;
        _mapSelectedLightTime = matchMakingController.mapSelectedLightTime;
    }

    void OnEnable()
    {
      
    }

    public void SetInfo(Level level,bool isSelected)
    {
        _isSelected = isSelected;
        bgImage.sprite = level.Sprite;
        levelName.text = I2.Loc.ScriptLocalization.Get(level.levelID);
      
        // A card without countryImage shows no flag.
        if(countryImage != null && level.NationalFlag != null)
        {
            countryImage.gameObject.SetActive(true);
            countryImage.sprite = level.NationalFlag;
        }
        else if (countryImage != null)
        {
            countryImage.gameObject.SetActive(false);
        }
       
        PlayDoTween();
    }

    void PlayDoTween()
    {
        animatioinFinish = false;
        if (_isSelected)
        {          
            this.gameObject.transform.localPosition = new Vector3(0,50,0);
            this.gameObject.transform.localScale= _mapSelectedScaleStart;

            var graphics = this.gameObject.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                graphics[i].color = new Color(1, 1, 1, 1);
            }
            // The light overlay fades out over its own duration while the card scales to its end
            // size.
            lightImage.DOFade(0,_mapSelectedLightTime);
            this.gameObject.transform.DOScale(_mapSelectedScaleEnd, _mapSelectedAnimationTime).OnStepComplete(OnComplete);
        }
        else
        {
            // Integer Random.Range excludes the upper bound, so x lies in -400 to 399 and y in
            // -200 to 139.
            int xposition = Random.Range(-400, 400);
            int yposition = Random.Range(-200, 140);
            this.gameObject.transform.localPosition = new Vector3(xposition, yposition, 0);
            this.gameObject.transform.DOBlendableLocalMoveBy(new Vector3(0, _mapNormalMoveUpDistance, 0), _mapNormalMoveUpTime);
            this.gameObject.transform.localScale=new Vector3(1,1,1);

            var graphics = this.gameObject.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                // Everything starts transparent so the fade-in below can reveal it; lightImage is
                // skipped by the fades and stays invisible.
                graphics[i].color = new Color(1, 1, 1, 0);
            }

            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] != lightImage)
                {
                    graphics[i].DOFade(1, _mapNormalAppearTime).SetEase(_mapNormalAppearEase);
                    // The fade-out waits for the appear time plus the show time; with a 0.3 s
                    // appear and a 1 s show it starts at 1.3 s, the same moment the shrink begins.
                    graphics[i].DOFade(0, _mapNormalDisappearTime).SetDelay(_mapNormalShowTime + _mapNormalAppearTime);
                }
            }
            this.gameObject.transform.DOScale(_mapNormalDisappearScale, _mapNormalDisappearTime).SetDelay(_mapNormalShowTime + _mapNormalAppearTime).OnStepComplete(OnComplete);
        }

        // These three values are re-read after the tweens are queued, so changes on the controller
        // apply from the next card, not the running one.
        _mapNormalAppearTime = matchMakingController.mapNormalAppearTime;
        _mapNormalShowTime = matchMakingController.mapNormalShowTime;
        _mapNormalDisappearTime = matchMakingController.mapNormalDisappearTime;
    }

    private void OnComplete()
    {
        animatioinFinish = true;
    }
}
