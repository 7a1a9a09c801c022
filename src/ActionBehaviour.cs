using VallaNex;
using UnityEngine;

#pragma warning disable

/// <summary>
/// Gives a lazy ActionHandler, reusing one on the object or adding one the first time it is needed.
/// </summary>
public class ActionBehaviour : MonoBehaviour
{
    ActionHandler _a;

    public ActionHandler actionHandler
    {
        get
        {
            if (_a == null)
            {
                _a = this.gameObject.GetComponent<ActionHandler>();
            }
            if (_a == null)
            {
                _a = this.gameObject.AddComponent<ActionHandler>();
            }
            return _a;
        }
        set
        {
            _a = value;
        }
    }
}
