using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menus' tab bars, run through frames.
/// </summary>
public class MenuTests : EngineTest
{
    [Fact]
    public void ShopTabBarOpensOnTheTabAskedForAndMovesToTheTabClicked()
    {
        var bar = new GameObject("tabs");
        bar.SetActive(false);
        var tabBar = bar.AddComponent<ShopTabController>();
        tabBar.selected = new GameObject("highlight").AddComponent<RectTransform>();
        tabBar.selectedColor = Color.white;
        tabBar.inactiveColor = Color.gray;
        var look = ScriptableObject.CreateInstance<ButtonState>();
        look.scale = 1f;
        look.bgColor = Color.white;
        var tabs = new TabButton[2];
        for (int i = 0; i < 2; i++)
        {
            var rect = new GameObject("tab" + i).AddComponent<RectTransform>();
            rect.SetParent(bar.transform);
            rect.anchoredPosition = new Vector2(100 * i, 0);
            rect.sizeDelta = new Vector2(80 + 20 * i, 40);
            rect.gameObject.AddComponent<Button>();
            var helper = rect.gameObject.AddComponent<ButtonHelper>();
            helper.normalState = look;
            helper.rootTransform = rect;
            tabs[i] = rect.gameObject.AddComponent<TabButton>();
            tabs[i].text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            tabs[i].shopState = (ShopState)i;
        }
        int clicked = -1;
        tabBar.onTabButton = i => clicked = i;

        // A menu short of diamonds opens the shop on the diamonds tab: the highlight takes the
        // tab's place and width on the first frame.
        ShopTabController.openState = ShopState.DIAMONDS;
        bar.SetActive(true);
        Frames(1);
        Assert.Equal(100f, tabBar.selected.anchoredPosition.x);
        Assert.Equal(100f, tabBar.selected.sizeDelta.x);
        Assert.Equal(Color.white, tabs[1].text.color);
        Assert.Equal(Color.gray, tabs[0].text.color);

        // A click on the coins tab moves the highlight there and passes its index on.
        tabs[0].OnClick();
        Assert.Equal(0, clicked);
        Assert.Equal(0f, tabBar.selected.anchoredPosition.x);
        Assert.Equal(80f, tabBar.selected.sizeDelta.x);
        Assert.Equal(Color.white, tabs[0].text.color);
        Assert.Equal(Color.gray, tabs[1].text.color);
    }
}
