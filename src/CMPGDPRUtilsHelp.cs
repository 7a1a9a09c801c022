/*
 * Static wrappers around CMPGDPRUtils.Instance for GDPR consent, plus handlers that record the
 * answer in PlayerPrefs under KEY_OUT_PUT_AD: 1 when the user declines, 0 when they agree.
 */
using UnityEngine;

public class CMPGDPRUtilsHelp : MonoBehaviour
{

    public static string KEY_OUT_PUT_AD = "out_put_interest-based_ad";
    // Use this for initialization
    void Awake()
    {
    }
    public static bool checkIsGDPREnforcedCountry()
    {
        return CMPGDPRUtils.Instance.checkIsGDPREnforcedCountry();
    }

    public static bool checkIfGDPRAgreedPolicyUpdates()
    {
        return CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates();
    }
    public static bool checkIfGDPRAgreedAdStayInformed()
    {
        return CMPGDPRUtils.Instance.checkIfGDPRAgreedAdStayInformed();
    }
    public static void setGDPRAgreedAdStayInformed(bool isAgreed)
    {
        Debug.Log("[CMPGDPRUtilsHelp] setGDPRAgreedAdStayInformed isAgreed: " + isAgreed);
        CMPGDPRUtils.Instance.setGDPRAgreedAdStayInformed(isAgreed);

        if (!isAgreed)
        {
            // Only a refusal has a side effect; agreeing does not turn ad consent back on.
            OnCloseADCollect();
        }
        else
        {
        }
    }

    public static void onGDPRAgree(string isAgreed)
    {
       
        Debug.Log("{ onGDPRAgree  msg received@@@@@@   return value:" + isAgreed);
        // Only "1" or "true" count as agreement; any other text, null included, stores 1 and quits
        // the application.
        if (isAgreed == "1" || isAgreed == "true")
        {
            PlayerPrefs.SetInt(KEY_OUT_PUT_AD, 0);
        }
        else
        {
            PlayerPrefs.SetInt(KEY_OUT_PUT_AD, 1);
            Application.Quit();
            Debug.Log("CMPGDPRUtilsHelp  Application.Quit()");
        }
    }

    public static void OnCloseADCollect()
    {
        Debug.Log("[CMPGDPRUtilsHelp] OnCloseADCollect ");
        PlayerPrefs.SetInt(KEY_OUT_PUT_AD, 1);
        // Also tells IronSource that consent was not given, besides the stored flag.
        IronSource.Agent.setConsent(false);
        Debug.Log("[CMPGDPRUtilsHelp] OnCloseADCollect over");
    }
}
