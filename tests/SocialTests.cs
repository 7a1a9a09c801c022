using UnityEngine;
using Xunit;

public class CMPGDPRUtilsHelpTests : EngineTest
{
    [Fact]
    public void RefusalsAreStoredAndRefusingThePolicyQuits()
    {
        CMPGDPRUtilsHelp.setGDPRAgreedAdStayInformed(false);
        Assert.Equal(1, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 0));

        CMPGDPRUtilsHelp.onGDPRAgree("true");
        Assert.Equal(0, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 1));
        Assert.False(EngineHost.QuitRequested);

        CMPGDPRUtilsHelp.onGDPRAgree("0");
        Assert.Equal(1, PlayerPrefs.GetInt(CMPGDPRUtilsHelp.KEY_OUT_PUT_AD, 0));
        Assert.True(EngineHost.QuitRequested);
    }
}
