/*
 * Moves a highlight bar under the selected tab and recolours every tab's text. Tabs are collected
 * and numbered on enable; the first LateUpdate after that forces a layout pass before placing the
 * highlight on the current tab. Clicks move the highlight and call onTabButton with the tab's
 * index.
 */
using System;
using UnityEngine;

public class TabController : MonoBehaviour
{
    public RectTransform selected;
    protected TabButton[] tabButtons;
    public Color selectedColor;
    public Color inactiveColor;

    protected bool init;
    protected int currentTabIndex;

    public System.Action<int> onTabButton;

    protected virtual void OnEnable()
    {
        init = false;
        // Indices follow child order in the hierarchy and are refreshed on every enable.
        tabButtons = GetComponentsInChildren<TabButton>();

        for (int i = 0; i < tabButtons.Length; i++)
            tabButtons[i].index = i;
    }

	protected virtual void LateUpdate()
	{
        if (!init)
        {
            // Layout must be rebuilt first so tab positions and widths are final before the
            // highlight is placed.
            Canvas.ForceUpdateCanvases();
            SelectTabButton(currentTabIndex);
            init = true;
        }
	}

    public void SelectTabButton(int index)
    {
        if (tabButtons != null)
            for (int i = 0; i < tabButtons.Length; i++)
            {
                // An index outside the tab range leaves both the selection and currentTabIndex
                // unchanged.
                if (index == i)
                {
                    currentTabIndex = i;
                    SetSelection(tabButtons[i].rectTransform);
                }
            }
    }

    public virtual void OnTabButton(RectTransform button, int index)
    {
        SetSelection(button);
        if (onTabButton != null)
        {
            onTabButton(index);
        }
    }

    public void SetSelection(RectTransform target)
    {
        // Keeps the highlight's own y, takes the tab's x, and sets its width to the tab's width.
        selected.anchoredPosition = new Vector2(target.anchoredPosition.x, selected.anchoredPosition.y);
        selected.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, target.sizeDelta.x);
        for (int i = 0; i < tabButtons.Length; i++)
        {
            tabButtons[i].text.color = (tabButtons[i] == target.GetComponent<TabButton>()) ? selectedColor : inactiveColor;
            // Each tab needs a ButtonHelper and a text component, or this loop fails.
            tabButtons[i].GetComponent<ButtonHelper>().UpdateColors();
        }
    }
}
