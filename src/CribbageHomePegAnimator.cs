/*
 * Plays an endless pegging demo in which red and blue each own two pegs and a path of hole
 * transforms, and turns alternate between the colours. On a turn, the moving colour's other peg
 * leapfrogs to a random number of holes past its leading peg. It grows while travelling hole by
 * hole along the path, then shrinks back. When a colour's leading peg already sits on the last
 * hole, that turn resets both colours to the first two holes instead.
 */
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

public class CribbageHomePegAnimator : MonoBehaviour
{
    [FoldoutGroup("Refs")]
    public Transform[] pegsR;
    [FoldoutGroup("Refs")]
    public Transform[] pegsB;
    [FoldoutGroup("Paths")]
    public Transform[] pathR;
    [FoldoutGroup("Paths")]
    public Transform[] pathB;

    [FoldoutGroup("Animation")]
    public Vector2Int moveRange = new Vector2Int(5, 10);
    [FoldoutGroup("Animation")]
    public float pegScaleRest = 1f;
    [FoldoutGroup("Animation")]
    public float pegScaleMove = 1.333f;
    [FoldoutGroup("Animation")]
    public float pegScaleTime = 0.2f;
    [FoldoutGroup("Animation")]
    public Anims.Modes pegScaleMode = Anims.Modes.EaseInOut;
    [FoldoutGroup("Animation")]
    public Vector2 pegMoveSpeedRange = new Vector2(0.5f, 2f);
    [FoldoutGroup("Animation")]
    public Vector2Int pegMoveDistRange = new Vector2Int(3, 10);

    /// <summary>
    /// Lead indices are 0 or 1 and select entries in the peg and position arrays; resetPegs in
    /// Start replaces the initial array contents.
    /// </summary>
    int leadPegR, leadPegB;
    int[] posR = new int[] { 1, 0, };
    int[] posB = new int[] { 1, 0, };
    int tgtPegR = 0;
    int tgtPegB = 0;
    /// <summary>
    /// Hole count taken from pathR; pathB is indexed with the same bound, so it must be at least as
    /// long.
    /// </summary>
    int maxPegs = 0;
    private void Start()
    {
        this.maxPegs = this.pathR.Length;
        this.resetPegs();
        this.StartCoroutine(this.animatePegs());
    }
    private IEnumerator animatePegs()
    {
        bool moveRed = true;
        while (true) {
            int amt = UnityEngine.Random.Range(this.moveRange.x, this.moveRange.y);
            yield return this.animatePeg(moveRed, amt);
            moveRed = !moveRed;
        }
    }
    private void resetPegs()
    {
        this.leadPegR = 0;
        this.pegsR[0].position = this.pathR[0].position;
        this.pegsR[1].position = this.pathR[1].position;
        this.posR[0] = 0;
        this.posR[1] = 1;
        this.leadPegB = 0;
        this.pegsB[0].position = this.pathB[0].position;
        this.pegsB[1].position = this.pathB[1].position;
        this.posB[0] = 0;
        this.posB[1] = 1;

    }
    private IEnumerator animatePeg(bool isRed, int dist)
    {
        Transform pegTF;
        int fromIndex;
        int toIndex;
        if (isRed) {
            fromIndex = this.posR[this.leadPegR];
            // A leading peg on the last hole ends the run: both colours reset without animation
            // and this turn moves nothing.
            if (this.posR[this.leadPegR] >= this.maxPegs - 1) {
                this.resetPegs();
                yield break;
            }
            toIndex = Mathf.Min(this.maxPegs - 1, fromIndex + dist);
            // After a reset (posR {0,1}, lead 0) with dist 7, the target is 0 + 7 = 7, and the
            // lead switches to peg 1, which moves from hole 1 to 7. The next red turn with dist 5
            // sends peg 0 from hole 0 to 12.
            this.leadPegR = (this.leadPegR + 1) & 1;
            fromIndex = this.posR[this.leadPegR];
            this.posR[this.leadPegR] = toIndex;
            pegTF = this.pegsR[this.leadPegR];
        } else {
            fromIndex = this.posB[this.leadPegB];
            if (this.posB[this.leadPegB] >= this.maxPegs - 1) {
                this.resetPegs();
                yield break;
            }
            toIndex = Mathf.Min(this.maxPegs - 1, fromIndex + dist);
            this.leadPegB = (this.leadPegB + 1) & 1;
            fromIndex = this.posB[this.leadPegB];
            this.posB[this.leadPegB] = toIndex;
            pegTF = this.pegsB[this.leadPegB];
        }
        // The grow runs alongside the move, and the shrink afterwards is not waited on, so the
        // next turn can start while it finishes.
        this.StartCoroutine(Anims.scale(pegTF,
            this.pegScaleRest, this.pegScaleMove, this.pegScaleTime, 0, this.pegScaleMode));
        yield return this.moveAlongPath(pegTF, isRed, fromIndex, toIndex);
        this.StartCoroutine(Anims.scale(pegTF,
            this.pegScaleMove, this.pegScaleRest, this.pegScaleTime, 0, this.pegScaleMode));
    }
    private IEnumerator moveAlongPath(Transform tf, bool isRed, int fromHole, int toHole)
    {
        float dist = toHole - fromHole;
        // InverseLerp clamps to 0..1, so with the defaults a 3-hole hop takes 0.5 s, a 10-hole hop
        // 2 s, and a 6-hole hop about 1.14 s.
        float speedPct = Mathf.InverseLerp(this.pegMoveDistRange.x, this.pegMoveDistRange.y, dist);
        float time = Mathf.Lerp(this.pegMoveSpeedRange.x, this.pegMoveSpeedRange.y, speedPct);
        yield return Anims.interp(time, 0f, Anims.Modes.EaseInOut, (pct) =>
        {
            // Eased progress becomes a fractional hole count. For example, from hole 2 over 7
            // holes at pct 0.5, frac 3.5 puts the peg halfway between holes 5 and 6, so it follows
            // the path's segments. A whole frac bumps toPos to keep a segment, and interp 0 then
            // places the peg on fromPos.
            var frac = dist * pct;
            var flow = Mathf.Floor(frac);
            var fromPos = fromHole + (int)flow;
            var toPos = fromHole + Mathf.CeilToInt(frac);
            if (toPos == fromPos) {
                toPos += 1;
            }
            var interp = frac - flow;
            fromPos = Mathf.Clamp(fromPos, 0, maxPegs - 1);
            toPos = Mathf.Clamp(toPos, 0, maxPegs - 1);
            if (isRed) {
                if (toPos < fromPos) {
                    tf.position = pathR[toPos].position;
                } else {
                    tf.position = Vector3.Lerp(pathR[fromPos].position, pathR[toPos].position, interp);
                }
            } else {
                if (toPos < fromPos) {
                    tf.position = pathB[toPos].position;
                } else {
                    tf.position = Vector3.Lerp(pathB[fromPos].position, pathB[toPos].position, interp);
                }
            }
        }, null, null, null);
        // The final position is set straight to the target hole, independent of the last eased
        // value.
        if (isRed) {
            tf.position = pathR[toHole].position;
        } else {
            tf.position = pathB[toHole].position;
        }
    }
}
