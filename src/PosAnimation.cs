/*
 * Moves the object in a straight line, from where it stands when InitSetting runs to finialPos,
 * using the 0 to 1 progress that BaseAnimation.Update passes in.
 */
using UnityEngine;

public class PosAnimation : BaseAnimation
{
    public Vector3 finialPos = Vector3.zero;
    public Vector3 initPos = Vector3.zero;
    private Vector3 devPos = Vector3.zero;
    public override void Animate(float fPercent)
    {
        transform.position = initPos + devPos * fPercent;
    }
    public override void InitSetting()
    {
        timer = 0;
        initPos = transform.position;
        devPos = finialPos - initPos;
        animate = true;

        Debug.Log("========");
    }
}
