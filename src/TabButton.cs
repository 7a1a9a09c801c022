/*
 * A tab that finds its parent TabController on wake and, when clicked, passes its own rect and the
 * index that controller assigned.
 */
using UnityEngine;
using TMPro;

public class TabButton : MonoBehaviour
{
    [HideInInspector]
    public int index;
    public MenuState menuState;
    public ShopState shopState;
    TabController parentController;
    public TextMeshProUGUI text;
    [HideInInspector]
    public RectTransform rectTransform;

    void Awake()
    {
        parentController = GetComponentInParent<TabController>();
        rectTransform = GetComponent<RectTransform>();
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnClick()
    {
        parentController.OnTabButton(GetComponent<RectTransform>(), index);
    }
}
