using UnityEngine;

/// <summary>
/// The publisher's native GDPR consent library: whether the player's country enforces GDPR and
/// what the player has agreed to.
/// </summary>
public class CMPGDPRUtils : Singleton<CMPGDPRUtils>
{
    readonly AndroidJavaObject _AndroidObject = new AndroidJavaObject("com.privifen.gdpr.CMPGDPRUtils");

    public bool checkIsGDPREnforcedCountry()
    {
        return _AndroidObject.CallStatic<bool>("checkIsGDPREnforcedCountry");
    }

    public bool checkIfGDPRAgreedPolicyUpdates()
    {
        return _AndroidObject.CallStatic<bool>("checkIfGDPRAgreedPolicyUpdates");
    }

    public bool checkIfGDPRAgreedAdStayInformed()
    {
        return _AndroidObject.CallStatic<bool>("checkIfGDPRAgreedAdStayInformed");
    }

    public void setGDPRAgreedAdStayInformed(bool isAgreed)
    {
        _AndroidObject.CallStatic("setGDPRAgreedAdStayInformed", isAgreed);
    }
}
