using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One star or crown of the results header: hidden until its animation starts.
/// </summary>
public class ResultsStarController : MonoBehaviour
{
    public Image image;
    public Animator animator;

    public void HideStar()
    {
        image.enabled = false;
    }

    public void SetSprite(Sprite sprite)
    {
        image.sprite = sprite;
    }

    /// <summary>
    /// Shows the star and plays the animation of this name from its start.
    /// </summary>
    public void StartAnimation(string animationName)
    {
        image.enabled = true;
        animator.Play(animationName, -1, 0f);
    }
}
