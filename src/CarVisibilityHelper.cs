/*
 * Tracks whether this object's renderer is seen by any camera through Unity's visibility
 * callbacks, reporting visible until the first callback.
 */
using UnityEngine;

public class CarVisibilityHelper : MonoBehaviour
{
    bool visible = true;

    void Start()
    {
    
    }

    // Update is called once per frame
    void Update()
    {
    
    }

    void OnBecameVisible()
    {
        this.visible = true;
    }	

    void OnBecameInvisible()
    {
        this.visible = false;
    }

    public bool IsVisible()
    {
        return visible;
    }
}
