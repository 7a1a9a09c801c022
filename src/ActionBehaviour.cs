/*
 * Lazily resolves an ActionHandler on the same GameObject for any subclass, reusing an existing
 * component or adding one on first access.
 */
using VallaNex;
using UnityEngine;

#pragma warning disable

public class ActionBehaviour : MonoBehaviour
{
    ActionHandler _actionHandler;

    public ActionHandler actionHandler
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed handler as missing, so it is
            // looked up or re-added.
            if (_actionHandler == null)
            {
                _actionHandler = this.gameObject.GetComponent<ActionHandler>();
            }
            if (_actionHandler == null)
            {
                _actionHandler = this.gameObject.AddComponent<ActionHandler>();
            }
            return _actionHandler;
        }
        set
        {
            _actionHandler = value;
        }
    }
}
