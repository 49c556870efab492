/*
 * Drives one home-screen card through three independent motions. Update eases a z rotation on
 * spinTransform toward a target every frame. Position moves run as coroutines on the card's own
 * transform. Face flips spin flipTransform about y while lifting the card, and during an animated
 * flip setVisibleSide compares the camera direction with the front image's facing each frame to
 * decide which of the front and back objects is active.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class HomeCard : MonoBehaviour
{
    [FoldoutGroup("Refs")]
    public Image front;
    [FoldoutGroup("Refs")]
    public Image back;
    private GameObject frontParent;
    private GameObject backParent;
    [FoldoutGroup("Refs")]
    public Transform spinTransform;
    [FoldoutGroup("Refs")]
    public Transform flipTransform;
    [FoldoutGroup("Refs")]
    public Transform camTransform;
    private Transform mTransform;

    [FoldoutGroup("Animation")] [Title("Angle")]
    public float angleSmoothTime = 0.1333f;
    private float targetAng;
    private float angVel;

    [FoldoutGroup("Animation")] [Title("Moving")]
    public float moveTime = 1f;
    [FoldoutGroup("Animation")]
    public Anims.Modes moveMode = Anims.Modes.EaseInOut;
    [FoldoutGroup("Animation")]
    public AnimationCurve moveCurve;

    [FoldoutGroup("Animation")] [Title("Flipping")]
    public float flipHeightScale = 1.5f;
    [FoldoutGroup("Animation")]
    public float flipSpeed = 0.25f;
    [FoldoutGroup("Animation")]
    public Anims.Modes flipMode = Anims.Modes.EaseOut;
    public float flipHeight = 50f;

    /// <summary>
    /// Starts true in Awake, so the first face-down request always takes effect.
    /// </summary>
    private bool faceUp;
    private void Awake()
    {
        this.mTransform = this.transform;
        this.faceUp = true;
        this.targetAng = 0f;
        this.frontParent = this.front.gameObject;
        this.backParent = this.back.gameObject;
    }
    public void setSprite(Sprite newSprite)
    {
        this.front.sprite = newSprite;
    }
    private bool setVisibleSide()
    {
        // A negative dot product shows the front and hides the back, otherwise the reverse.
        // Objects are toggled only when the side changes, and the return value says whether they
        // were.
        float visible = Vector3.Dot(this.camTransform.position - this.front.transform.position, this.front.transform.forward);
        if (visible < 0f) {
            if (!this.frontParent.activeSelf) {
                this.frontParent.Activate();
                this.backParent.Deactivate();
                return true;
            }
        } else {
            if (this.frontParent.activeSelf) {
                this.frontParent.Deactivate();
                this.backParent.Activate();
                return true;
            }
        }
        return false;
    }
    public void flipFace(bool newFaceUp, bool animated)
    {
        // A request for the current face is ignored, whatever the animated flag.
        if (newFaceUp == this.faceUp) {
            return;
        }
        this.faceUp = newFaceUp;
        if (animated) {
            float posMax = this.flipHeight;
            float degMax = 180f;
            float flipStart;
            float flipEnd;
            if (this.faceUp) {
                flipStart = degMax;
                flipEnd = 0f;
            } else {
                flipStart = 0f;
                flipEnd = degMax;
            }
            this.StartCoroutine(Anims.interp(
                this.flipSpeed, 0f, this.flipMode, (pct) => {
                    float deg = Mathf.Lerp(flipStart, flipEnd, pct);
                    this.flipTransform.localEulerAngles = deg * Vector3.up;
                    var pos = this.mTransform.localPosition;
                    // The lift follows the absolute sine of the flip angle: zero at 0° and 180°,
                    // peaking at 90° at half of flipHeight, which is 25 with the default 50.
                    pos.z = 0.5f * Mathf.Abs(Mathf.Sin(deg * Mathf.Deg2Rad) * posMax);
                    this.mTransform.localPosition = pos;
                    this.setVisibleSide();
                }, null, null, null)
            );
        } else {
            // Without animation the rotation and active side are set at once, with no lift.
            this.flipTransform.localEulerAngles = this.faceUp ? Vector3.zero : new Vector3(0f, 180f, 0f);
            this.frontParent.SetActive(this.faceUp);
            this.backParent.SetActive(!this.faceUp);
        }
    }

    public void setTargetAngle(float newAng, bool animated)
    {
        this.targetAng = newAng;
        // Velocity is cleared so each new target is approached from rest. An unanimated call also
        // snaps the rotation, while an animated one is reached gradually by updateAngle.
        this.angVel = 0f;
        if (!animated) {
            this.spinTransform.localEulerAngles = new Vector3(0f, 0f, this.targetAng);
        }
    }
    private void updateAngle()
    {
        var ang = this.spinTransform.localEulerAngles;
        float newZ = Mathf.SmoothDampAngle(ang.z, this.targetAng, ref this.angVel, this.angleSmoothTime);
        ang.z = newZ;
        this.spinTransform.localEulerAngles = ang;
    }

    public void setTargetPos(Vector3 pos, bool animated)
    {
        if (animated) {
            var initPos = this.mTransform.position;
            // The start point is captured at call time. interp runs linearly and getPct reshapes
            // its percentage with moveMode and moveCurve, and LerpUnclamped lets values outside
            // 0..1 overshoot the endpoints.
            this.StartCoroutine(Anims.interp(this.moveTime, 0f, Anims.Modes.Linear, (pct) => {
                var usePct = Anims.getPct(pct, 1f, this.moveMode, this.moveCurve);
                this.mTransform.position = Vector3.LerpUnclamped(initPos, pos, usePct);
            }));
        } else {
            this.mTransform.position = pos;
        }
    }

    private void Update()
    {
        this.updateAngle();
    }
}
