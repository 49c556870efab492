/*
 * While playing, each frame moves the transform's local position between animMin and animMax,
 * using a percentage for each axis from Anims.getPct.
 */
using UnityEngine;

public class AnimAutoMoveCurve : Tether.AnimAutoBase {
    public AnimationCurve animCurveX = null;
    public AnimationCurve animCurveY = null;
    public AnimationCurve animCurveZ = null;

    public Vector3 animMin = Vector3.zero;
    public Vector3 animMax = Vector3.one;

    void Update () {
        if (playing) {
            updateLocalTime ();
            updateMove ();
        }
    }

    private void updateMove () {
        float localAnimTime = getOffsetTime ();
        float pctX = Anims.getPct (localAnimTime, animPeriod, animMode, animCurveX);
        // Y and Z fall back to the X percentage when they have no curve of their own, so one curve
        // moves all three axes together.
        float pctY = animCurveY == null ? pctX : Anims.getPct (localAnimTime, animPeriod, animMode, animCurveY);
        float pctZ = animCurveZ == null ? pctX : Anims.getPct (localAnimTime, animPeriod, animMode, animCurveZ);

        // LerpUnclamped lets a percentage outside 0..1 overshoot the range: with min 0, max 10 and
        // pct 1.2 the axis lands at 12.
        Vector3 position = new Vector3 (Mathf.LerpUnclamped (animMin.x, animMax.x, pctX),
                              Mathf.LerpUnclamped (animMin.y, animMax.y, pctY),
                              Mathf.LerpUnclamped (animMin.z, animMax.z, pctZ));
        mTransform.localPosition = position;
    }
}
