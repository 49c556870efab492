/*
 * Evaluates quadratic and cubic Bezier curves and builds a spline component from chained cubic
 * segments that share anchors. The spline is stored as a flat points array in which every third
 * entry is an anchor and the two between are handles. Editing methods move points, keep handles
 * aligned or mirrored per anchor mode, and insert or delete segments, then call resampleCurve
 * while resampling is active. Resampling fills nonUniformPts at even curve parameter and
 * uniformPts at even arc length, plus per-sample tangents, and GetPoint, GetDirection and
 * GetClosestPointOnPath read those samples rather than the control points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mathematical implementation of a Bezier Curve and Spline.
/// Allows a user to get positions, directions, and velocities along a Bezier
/// curve specified using the Bezier control points of points, directions, and
/// handles.
/// </summary>
public static class Bezier
{
    #region Quadratic
    /// <summary>
    /// Quadratic Bernstein form with t clamped to [0, 1]; at t = 0.5 the weights are 0.25, 0.5 and
    /// 0.25.
    /// </summary>
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        t = Mathf.Clamp01(t);
        float om = 1f - t;
        return om*om*p0 + 2f*om*t*p1 + t*t*p2;
    }

    /// <summary>
    /// Tangent of the quadratic curve; t is used as given, without clamping.
    /// </summary>
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        return 2f*(1f-t)*(p1-p0) + 2f*t*(p2-p1);
    }
    #endregion

    #region Cubic Bezier
    /// <summary>
    /// Cubic Bernstein form with t clamped to [0, 1]; at t = 0.5 the weights are 0.125, 0.375,
    /// 0.375 and 0.125, and t = 0 and 1 return p0 and p3.
    /// </summary>
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float om = 1f - t;
        return om*om*om*p0 + 3f*om*om*t*p1 + 3f*om*t*t*p2 + t*t*t*p3;
    }
    
    /// <summary>
    /// Derivative of the cubic form; at t = 0 it is 3(p1 - p0), so handle length sets the speed
    /// leaving an anchor.
    /// </summary>
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float om = 1f - t;
        return 3f*om*om*(p1-p0) + 6f*om*t*(p2-p1) + 3f*t*t*(p3 - p2);
    }
    #endregion
}

public class BezierSpline : MonoBehaviour
{
    /// <summary>
    /// Per-anchor rule applied by EnforceMode: Free leaves both handles alone, Aligned keeps them
    /// on one line through the anchor, and Mirrored also makes them equal in length.
    /// </summary>
    public enum ControlPointMode
    {
        Free,
        Aligned,
        Mirrored
    }

    /// <summary>
    /// Local-space control points with anchors at indexes 0, 3, 6 and so on; each curve uses four
    /// entries, and neighbours share an anchor, so a spline of n curves has 3n + 1 points.
    /// </summary>
    [SerializeField] private Vector3[] points;
    /// <summary>
    /// One mode per anchor, so there is one more mode than curves; a point finds its mode at (index
    /// + 1) / 3.
    /// </summary>
    [SerializeField] private ControlPointMode[] modes;


    [SerializeField] private float totalLength; //The total length of the original bezier curve
    [SerializeField] private float sampledLength; //The total length of the uniformPts polyline after uniform t sampling refit.
    /// <summary>
    /// Number of entries in both sample arrays, set by resampleCurve to 1 + CurveCount ×
    /// samplesPerCurve.
    /// </summary>
    [SerializeField] private int sampledPoints;
    /// <summary>
    /// Positions spaced evenly by distance along the curve, built in computeUniformSamples.
    /// </summary>
    [SerializeField] private Vector3[] uniformPts;
    /// <summary>
    /// Not serialized, so after loading these are null until EnsureTangents or a resample rebuilds
    /// them.
    /// </summary>
    private Vector3[] uniformTangents;
    private float[] uniformTangentAngles;

    /// <summary>
    /// Positions at evenly spaced curve parameter, so their spacing varies with the curve's speed.
    /// </summary>
    [SerializeField] private Vector3[] nonUniformPts;
    /// <summary>
    /// Dense polyline of cubicSegSamples points per curve, used to measure length and to place the
    /// uniform samples.
    /// </summary>
    private Vector3[] cubicPts;
    private int cubicSegSamples = 50;

    //If resampleActive is true, the spline will automatically be resampled every time a control point is moved in the spline.
    private bool resampleActive = true;

    [SerializeField] private bool loop;

    [SerializeField] public int samplesPerCurve = 10;

    /// <summary>
    /// Returns the internal array itself, so a caller writing to it changes the stored samples.
    /// </summary>
    public Vector3[] getUniformPoints()
    {
        return uniformPts;
    }

    /// <summary>
    /// Turning looping on copies the first anchor's mode to the last and sets point 0 to itself.
    /// Through SetControlPoint this also copies it onto the last point and closes the curve.
    /// </summary>
    public bool Loop
    {
        get
        {
            return loop;
        }
        set
        {
            loop = value;
            if (value)
            {
                modes[modes.Length - 1] = modes[0];
                SetControlPoint(0, points[0], false);
            }
        }
    }

    public int ControlPointCount
    {
        get
        {
            return points.Length;
        }
    }

    /// <summary>
    /// Lets a caller make several edits without resampling after each one; resampleCurve turns
    /// resampling back on.
    /// </summary>
    public void pauseResampling()
    {
        resampleActive = false;
    }

    public void resampleCurve()
    {
        resampleActive = true;
        // Example: two curves with samplesPerCurve 10 give 21 samples, so each curve gets ten
        // spans.
        sampledPoints = 1 + CurveCount * samplesPerCurve;
        computeNonUniformSamples();
        computeUniformSamples();
    }

    public void computeNonUniformSamples()
    {
        if (nonUniformPts == null || nonUniformPts.Length != sampledPoints)
        {
            nonUniformPts = new Vector3[sampledPoints];
        }

        for (int i = 0; i < sampledPoints; i++)
        {
            //Update the non-uniform sample points.
            float t = Mathf.Clamp01(((float)i / (float)(sampledPoints - 1)));
            nonUniformPts[i] = CalculatePoint(t, true);
        }
    }

    private void computeUniformSamples()
    {
        int cubicCurves = CurveCount;

        if (uniformPts == null || uniformPts.Length != sampledPoints)
        {
            uniformPts = new Vector3[sampledPoints];
        }

        if (uniformTangentAngles == null || uniformTangentAngles.Length != sampledPoints)
        {
            uniformTangents = new Vector3[sampledPoints];
            uniformTangentAngles = new float[sampledPoints];
        }

        // Each curve is sampled at t from 0 to 1 inclusive, so the last sample of one curve and
        // the first of the next lie on the same anchor and add zero length.
        int cubics = cubicCurves * cubicSegSamples;
        if (cubicPts == null || cubicPts.Length != cubics)
        {
            cubicPts = new Vector3[cubics];
        }

        cubicPts[0] = points[0];
        int ci = 0;
        for (int cc = 0; cc < cubicCurves; cc++)
        {
            int i = cc * 3;
            for (int curveIdx = 0; curveIdx < cubicSegSamples; curveIdx++)
            {
                float t = curveIdx / (float)(cubicSegSamples-1);
                Vector3 pt = Bezier.GetPoint(points[i], points[i+1], points[i+2], points[i+3], t);
                cubicPts[ci++] = pt;
            }
        }

        //Sum total distances of the cubic bezier pts.
        totalLength = 0;
        for (int i = 0; i < cubics - 1; i++)
        {
            Vector3 diff = cubicPts[i + 1] - cubicPts[i];
            totalLength += diff.magnitude;
        }

        //Evenly distribute the pts into uniformPts[] using the total length.
        float step = totalLength / (sampledPoints - 1);

        uniformPts[0] = points[0];
        // The last slot is preset because the march below writes a slot only when the remaining
        // step fits before the next dense point, and rounding can leave the final step unplaced.
        uniformPts[sampledPoints - 1] = points[points.Length - 1];

        Vector3 iterPt = uniformPts[0];
        int nextCubicPtIdx = 1;
        for (int i = 1; i < sampledPoints; i++)
        {
            float step_left = step;

            // nextCubicPtIdx and iterPt carry over between outer iterations, so the march walks
            // the dense polyline only once in total.
            for (; nextCubicPtIdx < cubics; nextCubicPtIdx++)
            {
                Vector3 nextCubPt = cubicPts[nextCubicPtIdx];
                Vector3 diffVec = nextCubPt - iterPt;
                float cubPtDist = diffVec.magnitude;

                // A dense point nearer than the distance still owed is passed. Otherwise the
                // sample is placed toward it by the leftover fraction, e.g. 0.2 left on a 0.8
                // segment places it a quarter of the way along.
                if (cubPtDist < step_left)
                {
                    //Can march the iterpt to the next cubic pt. Update steps.
                    step_left -= cubPtDist;
                    iterPt = nextCubPt;
                }
                else
                {
                    uniformPts[i] = Vector3.Lerp(iterPt, nextCubPt, step_left / cubPtDist);
                    iterPt = uniformPts[i];
                    break;
                }
            }
        }

        // The evenly spaced samples cut the corners of the dense polyline, so sampledLength can
        // come out a little shorter than totalLength.
        sampledLength = 0;
        for (int c = 0; c < sampledPoints - 1; c++)
        {
            Vector3 diff = uniformPts[c + 1] - uniformPts[c];
            sampledLength += diff.magnitude;
        }

        computeUniformTangents();
    }

    /// <summary>
    /// Rebuilds tangents only when their arrays are missing or the wrong size, as after loading,
    /// since they are not serialized.
    /// </summary>
    public void EnsureTangents()
    {
        if (uniformTangentAngles == null || uniformTangentAngles.Length != sampledPoints)
        {
            uniformTangents = new Vector3[sampledPoints];
            uniformTangentAngles = new float[sampledPoints];
            computeUniformTangents();
        }
    }

    /// <summary>
    /// Tangents are projected onto the XY plane; angles are degrees from +X as given by
    /// Vector2.SignedAngle, e.g. a segment heading straight up gives 90.
    /// </summary>
    private void computeUniformTangents()
    {
        Vector3 prevTangent = Vector3.right;
        float prevAngle = 0;

        for (int i = 0; i < sampledPoints - 1; i++)
        {
            Vector3 tempVec = uniformPts[i + 1] - uniformPts[i];
            tempVec.z = 0;
            // A zero-length segment keeps the previous tangent, which starts as +X and 0 degrees
            // before any segment has length.
            if (!Mathf.Approximately(tempVec.sqrMagnitude, 0))
            {
                prevTangent = tempVec.normalized;
                prevAngle = Vector2.SignedAngle(Vector2.right, new Vector2(prevTangent.x, prevTangent.y));
            }

            uniformTangents[i] = prevTangent;
            uniformTangentAngles[i] = prevAngle;
        }

        // The last sample has no segment after it, so it copies the one before; this needs at
        // least two samples.
        uniformTangents[sampledPoints - 1] = uniformTangents[sampledPoints - 2];
        uniformTangentAngles[sampledPoints - 1] = uniformTangentAngles[sampledPoints - 2];
    }

    /// <summary>
    /// In relative mode handles are returned as offsets: index % 3 == 1 is the handle after an
    /// anchor, measured from index - 1, and 2 is the handle before one, measured from index + 1.
    /// Anchors are returned as stored.
    /// </summary>
    public Vector3 GetControlPoint(int index, bool relative = true)
    {
        if (!relative)
        {
            return points[index];
        }
        else
        {
            switch (index % 3)
            {
                case 1:
                    return points[index] - points[index - 1];
                   
                case 2:
                    return points[index] - points[index + 1];
                    
                default:
                    return points[index];
                    
            }
        }
    }

    /// <summary>
    /// With relative set, a handle position is read as an offset from its anchor, the inverse of
    /// GetControlPoint. Moving an anchor drags its two handles by the same delta, so the shape
    /// around it is kept.
    /// </summary>
    public void SetControlPoint(int index, Vector3 point, bool relative = false)
    {
        if (relative)
        {
            switch (index % 3)
            {
                case 1:
                    point = point + points[index - 1];
                    break;
                case 2:
                    point = point + points[index + 1];
                    break;
            }
        }

        if (index % 3 == 0)
        {
            Vector3 delta = point - points[index];
            if (loop)
            {
                //Move neighbors.
                if (index == 0)
                {
                    points[1] += delta;
                    points[points.Length - 2] += delta;
                    points[points.Length - 1] = point;
                }
                else if (index == points.Length - 1)
                {
                    points[0] = point;
                    points[1] += delta;
                    points[index - 1] += delta;
                }
                else
                {
                    points[index - 1] += delta;
                    points[index + 1] += delta;
                }
            }
            else
            {
                //Move neighbors.
                if (index > 0)
                {
                    points[index - 1] += delta;
                }
                if (index + 1 < points.Length)
                {
                    points[index + 1] += delta;
                }
            }
        }

        points[index] = point;
        // Re-applies the anchor's mode so the opposite handle follows the one just moved.
        EnforceMode(index);

        if (resampleActive)
            resampleCurve();
    }

    /// <summary>
    /// Example: points 2, 3 and 4 all give (index + 1) / 3 = 1, the mode of anchor 3.
    /// </summary>
    public ControlPointMode GetControlPointMode(int index)
    {
        return modes[(index + 1) / 3];
    }

    public void SetControlPointMode(int index, ControlPointMode mode)
    {
        int modeIndex = (index + 1) / 3;
        modes[modeIndex] = mode;
        // In a loop the first and last modes describe one anchor, so they are kept equal.
        if (loop)
        {
            if (modeIndex == 0)
            {
                modes[modes.Length - 1] = mode;
            }
            else if (modeIndex == modes.Length - 1)
            {
                modes[0] = mode;
            }
        }
        EnforceMode(index);

        if (resampleActive)
            resampleCurve();
    }

    /// <summary>
    /// The handle that was moved, or the one before the anchor when the anchor itself moved, stays
    /// fixed, and the other handle is rebuilt from it.
    /// </summary>
    private void EnforceMode(int index)
    {
        int modeIndex = (index + 1) / 3;
        ControlPointMode mode = modes[modeIndex];
        // Without looping, the end anchors have only one handle each, so there is nothing to
        // enforce.
        if (mode == ControlPointMode.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1))
        {
            return;
        }

        int middleIndex = modeIndex * 3;
        int fixedIndex, enforcedIndex;
        if (index <= middleIndex)
        {
            fixedIndex = middleIndex - 1;
            if (fixedIndex < 0)
            {
                // In a loop, the handle before anchor 0 is the one before the last point, and the
                // handle after the last anchor is point 1.
                fixedIndex = points.Length - 2;
            }
            enforcedIndex = middleIndex + 1;
            if (enforcedIndex >= points.Length)
            {
                enforcedIndex = 1;
            }
        }
        else
        {
            fixedIndex = middleIndex + 1;
            if (fixedIndex >= points.Length)
            {
                fixedIndex = 1;
            }

            enforcedIndex = middleIndex - 1;
            if (enforcedIndex < 0)
            {
                enforcedIndex = points.Length - 2;
            }
        }

        Vector3 middle = points[middleIndex];
        // Example: anchor (0,0,0), fixed handle (-1,0,0) and other handle (0,2,0). Mirrored moves
        // the other handle to (1,0,0), and Aligned moves it to (2,0,0), keeping its distance of 2.
        Vector3 enforcedTangent = middle - points[fixedIndex];
        if (mode == ControlPointMode.Aligned)
        {
            enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
        }

        points[enforcedIndex] = middle + enforcedTangent;
    }

    public int CurveCount
    {
        get
        {
            // Integer division, e.g. 7 points give 2 curves.
            return (points.Length - 1) / 3;
        }
    }

    public float getSampledLength()
    {
        return sampledLength;
    }

    public float getLength()
    {
        return totalLength;
    }

    /// <summary>
    /// Wraps any value into [0, 1]: 2.3 gives about 0.3, -0.25 gives 0.75, exactly 1 stays 1, and 2
    /// gives 0.
    /// </summary>
    public static float clampPercent(float t)
    {
        // if greater than 1, we want the mod of t;
        // eg 1.1 mod 1 = 0.1, 1.2 mod 1 = 0.2 etc.
        if (t > 1)
        {
            return t % 1;
        }
        else if (t < 0)
        {
            return 1 + (t % 1);
        }
        return t;
    }

    /// <summary>
    /// Evaluates the control points directly instead of the samples; t is wrapped by clampPercent
    /// and split into a curve index and a local parameter.
    /// </summary>
    public Vector3 CalculatePoint(float t, bool useLocalPos = false)
    {
        // Without looping, t = 1 would select a curve past the last one, so the end point is
        // returned directly.
        if (!loop && Mathf.Approximately(t, 1f))
        {
            return useLocalPos ? points[points.Length - 1] : transform.TransformPoint(points[points.Length - 1]);
        }

        int i;
        float s;

        if (clampPercent(t) < 1)
        {
            // Example: t 0.6 with 2 curves gives s 1.2, so curve 1 (points 3 to 6) is evaluated at
            // local 0.2.
            s = clampPercent(t) * CurveCount;
            i = Mathf.FloorToInt(s);
            s -= i;
        }
        else
        {
            // Reached when the wrapped value is exactly 1, as for t = 1 in a loop; t % 1 then
            // gives 0, the start of the first curve, which a closed loop shares with its end.
            s = (t % 1) * CurveCount;
            i = Mathf.FloorToInt(s);
            s -= i;
        }

        i *= 3;

        if (useLocalPos)
        {
           return Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], s);
        }

        return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], s));
    }

    /// <summary>
    /// Returns a spline fraction for the world position by projecting it onto each uniform segment
    /// in local space. The fraction treats all segments as equal, each sampledLength divided by the
    /// number of segments long.
    /// </summary>
    public float GetClosestPointOnPath(Vector3 testWorldPos, float nearPctHint)
    {
        float segLen = sampledLength / (uniformPts.Length - 1);

        float minDist = float.MaxValue;
        float minPct = float.MaxValue;

        float retT = 0;
        Vector3 testPos = transform.InverseTransformPoint(testWorldPos);

        for (int i = 0; i < uniformPts.Length - 1; i++)
        {
            Vector3 segVec = uniformPts[i + 1] - uniformPts[i];

            Vector3 distVec = testPos - uniformPts[i];
            float segDist = Vector3.Dot(distVec, segVec.normalized);
            float projDist = (distVec - segVec.normalized * segDist).magnitude;

            // The projection must fall within the segment, except that the last segment also
            // accepts points past its end.
            bool segDistEndMax = segDist <= segVec.magnitude || i == uniformPts.Length - 2;

            // Returns 0 when no segment accepts the projection.
            if (segDist >= 0 && segDistEndMax && projDist < minDist)
            {
                minDist = projDist;

                float totalSegDist = i * segLen;
                float newTime = (totalSegDist + segDist) / sampledLength;
                float hintDiff = Mathf.Abs(newTime - nearPctHint);

                // retT moves to a candidate only if it lies nearer the path than every earlier
                // candidate and its time is nearer nearPctHint than every time already taken, so
                // the hint can keep an earlier match.
                if (hintDiff < minPct)
                {
                    minPct = hintDiff;
                    retT = newTime;
                }
            }
        }

        return retT;
    }

    /// <summary>
    /// Reads the cached samples instead of the curve: t is wrapped, scaled to a sample index and
    /// lerped between the two samples around it. Example: 21 samples and t 0.33 give index 6.6,
    /// which is 60% of the way from sample 6 to sample 7.
    /// </summary>
    public Vector3 GetPoint(float t, bool uniform, bool useLocalPos = false)
    {
        t = clampPercent(t);
        Vector3 retPos;

        if (t >= 1f)
        {
            if (uniform)
            {
                retPos = uniformPts[uniformPts.Length - 1];
            }
            else
            {
                retPos = nonUniformPts[nonUniformPts.Length - 1];
            }
        }
        else
        {
            // Both sample arrays have sampledPoints entries, so the uniform length also indexes
            // nonUniformPts.
            float newIndex = t * (uniformPts.Length - 1);
            float remainder = newIndex % 1;
            var indInt = (int)Mathf.FloorToInt(newIndex);
            
            if (uniform)
            {
                retPos = Vector3.Lerp(uniformPts[indInt], uniformPts[indInt + 1], remainder);
            }
            else
            {
                retPos = Vector3.Lerp(nonUniformPts[indInt], nonUniformPts[indInt + 1], remainder);
            }
        }

        if (useLocalPos)
        {
            return retPos;
        }
        return transform.TransformPoint(retPos);
    }


    /// <summary>
    /// Gives a smoothed direction from the uniform samples: at a sample it averages the two
    /// adjoining segment directions, and halfway along a segment it is that segment's direction
    /// alone.
    /// </summary>
    public Vector3 GetDirection(float t)
    {
        t = clampPercent(t);
        Vector3 retDir;
        
        if (t >= 1f)
        {
            retDir = uniformPts[uniformPts.Length - 1] - uniformPts[uniformPts.Length - 2];
        }
        else
        {
            float newIndex = t * (uniformPts.Length - 1);
            float remainder = newIndex % 1;
            int indInt = (int)Mathf.FloorToInt(newIndex);

            if (remainder < 0.5f)
            {
                Vector3 dirA = uniformPts[indInt + 1] - uniformPts[indInt];
                
                if (indInt > 0)
                {
                    Vector3 dirB = uniformPts[indInt] - uniformPts[indInt - 1];
                    dirB.Normalize();
                    dirA.Normalize();
                    // Example: remainder 0.2 weights the segment ahead 0.7 and the one behind 0.3.
                    float dLerp = remainder + 0.5f;
                    retDir = Vector3.Lerp(dirB, dirA, dLerp);
                }
                else
                {
                    // The first half of the first segment has no segment behind it, so its own
                    // direction is used.
                    retDir = dirA;
                }
            }
            else
            {
                Vector3 dirA = uniformPts[indInt + 1] - uniformPts[indInt];

                if (indInt < uniformPts.Length - 2)
                {
                    Vector3 dirB = uniformPts[indInt + 2] - uniformPts[indInt + 1];
                    dirA.Normalize();
                    dirB.Normalize();
                    float dLerp = remainder - 0.5f;
                    retDir = Vector3.Lerp(dirA, dirB, dLerp);
                }
                else
                {
                    retDir = dirA;
                }
            }
        }

        return transform.TransformDirection(retDir.normalized);
    }

    /// <summary>
    /// Uses the exact cubic derivative of the control points rather than the samples; t at or past
    /// 1 is taken as the end of the last curve.
    /// </summary>
    public Vector3 GetVelocity(float t)
    {
        int i;
        if (t >= 1f)
        {
            t = 1f;
            i = points.Length - 4;
        }
        else
        {
            t = Mathf.Clamp01(t) * CurveCount;
            i = (int)t;
            t -= i;
            i *= 3;
        }

        // Transforming the derivative as a point and subtracting the position removes translation
        // but keeps rotation and scale.
        return transform.TransformPoint(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)) - transform.position;
    }

    public Vector3 GetBezierDirection(float t)
    {
        return GetVelocity(t).normalized;
    }

    /// <summary>
    /// Inserts three points, one curve, before the given point index. Index 0 prepends a new curve
    /// to the left of the first anchor. Any other index samples the curve from points[index - 3] to
    /// points[index] at t 0.3, 0.5 and 0.7 and inserts the results ahead of points[index - 1].
    /// </summary>
    public void AddCurveBefore(int index)
    {
        //First control point of new curve depends on the currently selected control point.
        int splNewCurveInd;
        Vector3 newCurveK1;
        Vector3 newCurveK2;
        Vector3 newCurveK3;

        if (index == 0)
        {
            splNewCurveInd = index;
            newCurveK1 = points[0] + Vector3.left * 6f;
            newCurveK2 = points[0] + Vector3.left * 4f - Vector3.up * 2f;
            newCurveK3 = points[0] + Vector3.left * 2f;
        }
        else
        {
            splNewCurveInd = index - 1;
            newCurveK1 = Bezier.GetPoint(points[splNewCurveInd - 2], points[splNewCurveInd - 1], points[splNewCurveInd], points[splNewCurveInd + 1], 0.3f);
            newCurveK2 = Bezier.GetPoint(points[splNewCurveInd - 2], points[splNewCurveInd - 1], points[splNewCurveInd], points[splNewCurveInd + 1], 0.5f);
            newCurveK3 = Bezier.GetPoint(points[splNewCurveInd - 2], points[splNewCurveInd - 1], points[splNewCurveInd], points[splNewCurveInd + 1], 0.7f);
        }

        List<Vector3> newSplinePoints = new List<Vector3>(points.Length + 3);
        
        for (int i = 0; i < points.Length; i++)
        {
            if (i == splNewCurveInd)
            {
                newSplinePoints.Add(newCurveK1);
                newSplinePoints.Add(newCurveK2);
                newSplinePoints.Add(newCurveK3);
            }

            newSplinePoints.Add(points[i]);
        }

        points = newSplinePoints.ToArray();
        

        // The mode at index / 3 is duplicated to give the added anchor a mode.
        int modeIndex = index / 3;
        List<ControlPointMode> newModes = new List<ControlPointMode>(modes.Length + 1);
        for (int i = 0; i < modes.Length; i++)
        {
            if (modeIndex == i)
                newModes.Add(modes[i]);
            newModes.Add(modes[i]);
        }
        modes = newModes.ToArray();

        // Length - 4 is the anchor that starts the last curve, whose mode is re-applied after the
        // insert.
        EnforceMode(points.Length - 4);

        // In a loop, the last point and mode are reset to the first so the curve stays closed.
        if (loop)
        {
            points[points.Length - 1] = points[0];
            modes[modes.Length - 1] = modes[0];
            EnforceMode(0);
        }

        if (resampleActive)
            resampleCurve();
    }

    /// <summary>
    /// Mirrors AddCurveBefore. The last index appends a curve to the left of the end anchor. Any
    /// other index samples the curve from points[index] to points[index + 3] and inserts the three
    /// points after points[index + 1].
    /// </summary>
    public void AddCurveAfter(int index)
    {
        int splNewCurveInd;
        Vector3 newCurveK1;
        Vector3 newCurveK2;
        Vector3 newCurveK3;

        if (index == points.Length - 1)
        {
            splNewCurveInd = index;
            newCurveK1 = points[splNewCurveInd] + Vector3.left * 6f;
            newCurveK2 = points[splNewCurveInd] + Vector3.left * 4f - Vector3.up * 2f;
            newCurveK3 = points[splNewCurveInd] + Vector3.left * 2f;
        }
        else
        {
            splNewCurveInd = index + 1;
            newCurveK1 = Bezier.GetPoint(points[splNewCurveInd - 1], points[splNewCurveInd], points[splNewCurveInd + 1], points[splNewCurveInd + 2], 0.3f);
            newCurveK2 = Bezier.GetPoint(points[splNewCurveInd - 1], points[splNewCurveInd], points[splNewCurveInd + 1], points[splNewCurveInd + 2], 0.5f);
            newCurveK3 = Bezier.GetPoint(points[splNewCurveInd - 1], points[splNewCurveInd], points[splNewCurveInd + 1], points[splNewCurveInd + 2], 0.7f);
        }

        List<Vector3> newSplinePoints = new List<Vector3>(points.Length + 3);
        for (int i = 0; i < points.Length; i++)
        {
            newSplinePoints.Add(points[i]);
            if (i == splNewCurveInd)
            {
                newSplinePoints.Add(newCurveK1);
                newSplinePoints.Add(newCurveK2);
                newSplinePoints.Add(newCurveK3);
            }
        }
        points = newSplinePoints.ToArray();

        int modeIndex = index / 3;
        List<ControlPointMode> newModes = new List<ControlPointMode>(modes.Length + 1);
        for (int i = 0; i < modes.Length; i++)
        {
            newModes.Add(modes[i]);
            if (modeIndex == i)
                newModes.Add(modes[i]);
        }
        modes = newModes.ToArray();

        EnforceMode(points.Length - 4);

        if (loop)
        {
            points[points.Length - 1] = points[0];
            modes[modes.Length - 1] = modes[0];
            EnforceMode(0);
        }

        if (resampleActive)
            resampleCurve();
    }

    /// <summary>
    /// Appends a straight curve of three points spaced 1 unit apart along +x from the last point,
    /// copying the last mode.
    /// </summary>
    public void AddCurve()
    {
        Vector3 point = points[points.Length - 1];

        //Expand the control points by 3.
        Array.Resize(ref points, points.Length + 3);

        //Create new points for the new curve.
        point.x += 1f;
        points[points.Length - 3] = point;

        point.x += 1f;
        points[points.Length - 2] = point;

        point.x += 1f;
        points[points.Length - 1] = point;

        //Resize mode.
        Array.Resize(ref modes, modes.Length + 1);
        modes[modes.Length - 1] = modes[modes.Length - 2];

        EnforceMode(points.Length - 4);

        if (loop)
        {
            points[points.Length - 1] = points[0];
            modes[modes.Length - 1] = modes[0];
            EnforceMode(0);
        }

        if (resampleActive)
            resampleCurve();
    }


    /// <summary>
    /// Removes three consecutive points starting at index - 1 (or at 0), which drops one curve; a
    /// spline of a single curve is left as is. Example: 7 points and index 3 keep points 0, 1, 5
    /// and 6.
    /// </summary>
    public void DeleteSegment(int index)
    {
        if (points.Length <= 4)
            return;

        int modeIndex = index / 3;

        int startIndex = modeIndex * 3;

        if (index == 0)
        {
            startIndex = 0;
        }
        else
        {
            startIndex = index - 1;
        }

        for (int i = startIndex; i < points.Length - 3; i++)
        {
            points[i] = points[i + 3];
        }

        for (int i = modeIndex; i < modes.Length - 1; i++)
        {
            modes[i] = modes[i + 1];
        }

        Array.Resize(ref points, points.Length - 3);
        Array.Resize(ref modes, modes.Length - 1);

        EnforceMode(modeIndex);

        if (resampleActive)
            resampleCurve();
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it builds one straight
    /// curve along x from 1 to 4 with free anchors and samples it.
    /// </summary>
    public void Reset()
    {
        points = new [] {
            new Vector3(1f, 0f, 0f),
            new Vector3(2f, 0f, 0f),
            new Vector3(3f, 0f, 0f),
            new Vector3(4f, 0f, 0f),
        };

        modes = new [] {
            ControlPointMode.Free,
            ControlPointMode.Free
        };

        resampleCurve();
    }
}
