using UnityEngine;

/// <summary>
/// The shop's tab bar. It opens on the tab of openState, which a menu sets before it opens the
/// shop (the diamonds tab when the player is short of diamonds).
/// </summary>
public class ShopTabController : TabController
{
    public static ShopState openState;

    protected override void OnEnable()
    {
        base.OnEnable();
        for (int i = 0; i < tabButtons.Length; i++)
        {
            if (tabButtons[i].shopState == openState)
            {
                currentTabIndex = i;
            }
        }
    }
}
