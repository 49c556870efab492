/*
 * Drives an in-game HUD that shows a countdown clock and a score, and spawns floating text effects
 * around them. setTimer formats the time as m:ss and colors it by the fraction remaining. On
 * animated calls it also plays a warning sound and a sliding text effect when a minute boundary
 * passes or 30 or 10 seconds remain. Score setters store the true score at once and give the
 * difference to startCollecting, after which Update calls updateScoreCollection each frame to walk
 * the shown value toward collectTarget until stopCollecting snaps it. All effects come from a
 * PrefabPool built in Awake, so warmup and every spawn method depend on Awake having run first.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


using Sirenix.OdinInspector;

public class GameTimerView : MonoBehaviour {

    /// <summary>
    /// Chooses how a score-change label moves: spawnDeltaEffect uses scoreStyleGain for positive
    /// deltas and scoreStyleLoss for the rest.
    /// </summary>
    public enum ScoreStyle {
        FlyToScore,
        SpringUp,
        SpringDown
    }
    //=======================================
    // Fields
    //=======================================

    public static Vector3 lastTouchPos = Vector3.zero, lastOffsetPos = Vector3.zero, lastDragPos = Vector3.zero;

    [FoldoutGroup("Refs")]
    public TimerAudioModel audioModel;

    //how fast to collect points
    private static float collectionRateMin = 50f;
    /// <summary>
    /// With collectionRateMin this bounds the counting speed in points per second. startCollecting
    /// maps the size of a change onto this range: a change of 150 gives (150-50)/200 = 0.5, so 150
    /// points per second.
    /// </summary>
    private static float collectionRateMax = 250f;
    /// <summary>
    /// Minimum spacing in seconds between clock and info messages. A second message requested 0.5 s
    /// after the first is held back 0.833 s.
    /// </summary>
    private static float minInfoEffectTime = 1.333f;

    /// <summary>
    /// Duration of the main move for score labels. scoreAnimSlideTime is the extra slide-and-fade
    /// after a FlyToScore label arrives.
    /// </summary>
    private static float scoreAnimTime = 1f;
    private static float scoreAnimSlideTime = 0.5f;
    /// <summary>
    /// FlyToScore targets land a random 75 to 120 units to the right of the point three quarters of
    /// the way into the score text.
    /// </summary>
    private static float scoreSideOffsetMin = 75;
    private static float scoreSideOffsetMax = 120;

    /// <summary>
    /// On a time warning the timer text springs from this scale back to 1 over one second.
    /// </summary>
    private static float timeScaleMax = 1.5f;
    
    /// <summary>
    /// Timings and distances for spawnTimeEffect; clockAnimDist is a multiple of the label's own
    /// screen width.
    /// </summary>
    private static float clockAnimTimeIn = 1f;
    private static float clockAnimTimeOut = 0.5f;
    private static float clockAnimDelay = 0.5f;
    private static float clockAnimDist = 1.5f;
    private static float clockAnimScaleMin = 0.75f;
    private static float clockAnimScaleMax = 1.5f;

    /// <summary>
    /// The same set of values for spawnInfoEffect, which holds its label slightly longer (0.667 s
    /// rather than 0.5 s).
    /// </summary>
    private static float infoAnimTimeIn = 1f;
    private static float infoAnimTimeOut = 0.5f;
    private static float infoAnimDelay = 0.667f;
    private static float infoAnimDist = 1f;
    private static float infoAnimScaleMin = 0.75f;
    private static float infoAnimScaleMax = 1.5f;

    /// <summary>
    /// For each timer and score pair, the TMP_Text field wins when both are set; the legacy Text is
    /// used only when the TMP one is null.
    /// </summary>
    [FoldoutGroup("Refs")]
    public Text timer;
    [FoldoutGroup("Refs")]
    public TMP_Text tm_timer;
    [FoldoutGroup("Refs")]
    public Image timeIcon;
    [FoldoutGroup("Refs")]
    public Image timeBG;
    [FoldoutGroup("Refs")]
    public Text score;
    [FoldoutGroup("Refs")]
    public TMP_Text tm_score;
    [FoldoutGroup("Refs")]
    public Image scoreIcon;
    [FoldoutGroup("Refs")]
    public Image scoreBG;

    [FoldoutGroup("Prefabs")]
    public GameObject infoPrefab;
    [FoldoutGroup("Prefabs")]
    public GameObject scoreAddPrefab;
    [FoldoutGroup("Prefabs")]
    public GameObject bonusAddPrefab;
    [FoldoutGroup("Prefabs")]
    public GameObject timesUpPrefab;
    [FoldoutGroup("Prefabs")]
    public GameObject outOfMovesPrefab;

    [FoldoutGroup("Prefabs")]
    public GameObject gameCompletePrefab;
    [FoldoutGroup("Prefabs")]
    public GameObject cardCelebrationPrefab;

	/// <summary>
	/// Instance counts passed to prefabPool.warmup before play.
	/// </summary>
	[FoldoutGroup("Prefabs")]
	public int poolSizeInfo = 8;
	[FoldoutGroup("Prefabs")]
	public int poolSizeBonusAdd = 8;
	[FoldoutGroup("Prefabs")]
	public int poolSizeScoreAdd = 32;

    [FoldoutGroup("Refs")]
    public Transform fxParent;

    /// <summary>
    /// Timer colors are chosen by fraction of time remaining; the add and remove colors tint the
    /// score while it counts and color the delta labels.
    /// </summary>
    [FoldoutGroup("Colors")]
    public Color
        colorTimeMin = Colors.redLt(),
        colorTimeMid = Colors.orange(),
        colorTimeMax = Colors.white(),
        colorScoreAdd = Colors.green(),
        colorScoreRemove = Colors.red();

    [FoldoutGroup("Animation")]
    public Anims.Modes scoreMoveMode = Anims.Modes.EaseOut;

    [FoldoutGroup("Animation")]
    public ScoreStyle
        scoreStyleGain = ScoreStyle.FlyToScore,
        scoreStyleLoss = ScoreStyle.SpringDown;

    [FoldoutGroup("Animation"), Title("Score Animation")]
    public Anims.Modes scoreScaleMode = Anims.Modes.EaseOut;
    [FoldoutGroup("Animation")]
    public float
        scoreScaleMin = 1f,
        scoreScaleMax = 3f,
        scoreScaleTime = 1f;
    [FoldoutGroup("Animation")]
    public float scoreFadeTime = 0.3f;

    [FoldoutGroup("Animation")]
    public float floatUpDistance = 50f;

    [FoldoutGroup("Animation")]
    public float floatDownDistance = -100f;

    [FoldoutGroup("Animation")]
    public float floatUpScaleMax = 2f;

    /// <summary>
    /// Minimum spacing in seconds between score-change labels. A label requested sooner is delayed
    /// by the shortfall.
    /// </summary>
    [FoldoutGroup("Animation")]
    public float minEffectTime = 0.5f;
    /// <summary>
    /// Times, in Time.timeSinceLevelLoad seconds, of the last score label and the last clock or
    /// info message. These are used to compute the spacing delays.
    /// </summary>
    [HideInInspector]
    public float lastInfoEffectTime, lastEffectTime;

    /// <summary>
    /// Vertical placement of clock and info messages, as a fraction of the parent's world rect
    /// height.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float
        clockAnimOffsetY = -0.25f,
        infoAnimOffsetY = -0.333f;

    [FoldoutGroup("Refs")]
    public Sprite[] comboSprites;
    [FoldoutGroup("Refs")]
    public Sprite[] streakSprites;

    protected PrefabPool prefabPool;

    /// <summary>
    /// currentScore is the real score. displayScore is what the text shows while counting.
    /// collectTarget is where counting stops.
    /// </summary>
    protected float displayScore;
    protected float currentScore;
    /// <summary>
    /// Set by startCollecting and cleared by stopCollecting; Update only advances the count while
    /// it is true.
    /// </summary>
    protected bool collecting;
    /// <summary>
    /// collectionRate is points per second for the current count. It is replaced, not blended, by
    /// each startCollecting call.
    /// </summary>
    private float
        collectionRate = 50,
        collectTarget;
	/// <summary>
	/// The time passed to the previous setTimer call. Minute and second crossings are detected by
	/// comparing against it.
	/// </summary>
	private float lastTime;
	/// <summary>
	/// -1 never matches a real value, so the next setTimer always rebuilds the text.
	/// </summary>
	private int timerMins = -1;
	private int timerSecs = -1;
    [FoldoutGroup("Refs")]
    public Camera cameraUI, camera3D;

    /// <summary>
    /// Reused buffer for the timer text, so no new builder is allocated on each change.
    /// </summary>
    StringBuilder sb;
	//=======================================
	// Methods
	//=======================================

	private void Awake() {
        // The pool is created here, so warmup and any spawn called before Awake would have no pool
        // to draw from.
        prefabPool = new PrefabPool(transform);

        sb = new StringBuilder();
    }

    /// <summary>
    /// Shows a dash and resets the cached minutes and seconds, so the next setTimer rewrites the
    /// text even for an unchanged time.
    /// </summary>
    public void clearTimer() {
        if (tm_timer != null) {
            tm_timer.text = "-";
        }
        else if (timer != null) {
            timer.text = "-";
        }
        timerMins = -1;
        timerSecs = -1;
    }

    /// <summary>
    /// Pre-creates effect instances. The three optional end-of-game and celebration prefabs are
    /// warmed only when assigned.
    /// </summary>
    public virtual void warmup() {
		prefabPool.warmup(infoPrefab, poolSizeInfo);
		prefabPool.warmup(scoreAddPrefab, poolSizeScoreAdd);
		prefabPool.warmup(bonusAddPrefab, poolSizeBonusAdd);
		if (timesUpPrefab != null) {
			prefabPool.warmup(timesUpPrefab, 1);
		}
		if (outOfMovesPrefab != null) {
			prefabPool.warmup(outOfMovesPrefab, 1);
		}
		if (gameCompletePrefab != null) {
			prefabPool.warmup(gameCompletePrefab, 1);
		}
		if (cardCelebrationPrefab != null) {
			prefabPool.warmup(cardCelebrationPrefab, 4);
		}
    }

    /// <summary>
    /// Updates the clock text and color on every call. When animated, it compares against lastTime
    /// to fire at most one warning per crossing.
    /// </summary>
    public void setTimer(float time, float timeMax, bool animated = false) {

        //split into mins/secs string
        int mins = Mathf.FloorToInt(time / 60f);
        // Example: time 125.7 gives mins 2 and secs 5, which is shown as "2:05".
        int secs = Mathf.FloorToInt(time - mins * 60);

        if (animated) {
            bool play = false;
            string content = "";

            // A warning fires when the whole-minute count drops. For example, lastTime 120.2 and
            // time 119.9 give lastMins 2 and newMins 1, and the text reads "2 minutes left", using
            // the old value.
            int lastMins = Mathf.FloorToInt(lastTime / 60);
            int newMins = Mathf.FloorToInt(time / 60);
            // Stays 60 unless the under-a-minute branch runs. The audio choice below is made by
            // lastMins first in the minute case anyway.
            int newSecs = 60;

            if (lastMins > newMins) {
                play = true; //new minute =)
                if (lastMins == 1) {
                    content = Formatter.commaSep(lastMins) + " minute left";
                }
                else {
                    content = Formatter.commaSep(lastMins) + " minutes left";
                }
            }
            else if(newMins < 1) { //0 - 59 seconds left (if in starts in minutes, it'll stay in minutes for a while)

                // Fires only on the call where the whole second changes to exactly 30 or 10, so
                // many calls within the same second trigger once. A frame step that skips over 30
                // would not trigger.
                int lastSecs = Mathf.FloorToInt(lastTime);
                newSecs = Mathf.FloorToInt(time);
                
                if (newSecs != lastSecs) {
                    if(newSecs == 30 || newSecs == 10) {

                        play = true;
                        content = Formatter.commaSep(newSecs, 0) + " seconds left";
                    }
                }
            }

            // Sound choice: more than one minute passed, exactly one minute passed, then 30 s or
            // 10 s.
            if (play) {
                if(lastMins > 1) {
                    audioModel.Play(audioModel.timeWarnMinutes, 0f);
                }
                else if(lastMins == 1) {
                    audioModel.Play(audioModel.timeWarnMinute1, 0f);
                }
                else if(newSecs >= 30) {
                    audioModel.Play(audioModel.timeWarn30s, 0f);
                }
                else if(newSecs <= 10) {
                    audioModel.Play(audioModel.timeWarn10s, 0f);
                }
                
                // The timer pulses, then spawnTimeEffect slides the message text across.
                if (tm_timer != null) {
                    StartCoroutine(Anims.scale(tm_timer.transform, timeScaleMax, 1f, 1f, 0f, Anims.Modes.Spring));
                }
                else if (timer != null) {
                    StartCoroutine(Anims.scale(timer.transform, timeScaleMax, 1f, 1f, 0f, Anims.Modes.Spring));
                }
                spawnTimeEffect(content);
            }
            
        }
        // Recorded on non-animated calls too, so the next animated call measures crossings from
        // here.
        lastTime = time;
        //end text

        

        if (mins != timerMins || secs != timerSecs) {
            if (sb == null) {
                sb = new StringBuilder(); 
            }
            // Text is rebuilt only when the whole minute or second differs from the cached values.
            sb.Remove(0, sb.Length);
            timerMins = mins;
            timerSecs = secs;
            // Minutes are dropped under one minute: 45 s shows ":45" and 7 s shows ":07". Seconds
            // under ten get a leading zero.
            if (mins > 0) {
                if (secs >= 10) {
                    sb.AppendFormat("{0}:{1}", mins, secs);
                }
                else {
                    sb.AppendFormat("{0}:0{1}", mins, secs);
                }
            }
            else {
                if (secs >= 10) {
                    sb.AppendFormat(":{0}", secs);
                }
                else {
                    sb.AppendFormat(":0{0}", secs);
                }
            }

            if (tm_timer != null) {
                tm_timer.text = sb.ToString();
            }
            else if (timer != null) {
                timer.text = sb.ToString();
            }
        }

        //handle color changes...
        float percent = time / timeMax;
        Color color;
        // Below 20% of timeMax uses colorTimeMin and below 50% uses colorTimeMid. For example, 300
        // of 600 is 0.5, which uses colorTimeMax.
        if (percent < 0.2f) {
            color = colorTimeMin;
        }
        else if (percent < 0.5f) {
            color = colorTimeMid;
        }
        else {
            color = colorTimeMax;
        }
        if (tm_timer != null) {
            tm_timer.color = color;
        }
        else if (timer != null) {
            timer.color = color;
        }
        timeIcon.color = color;
    }

    // Use this for initialization
    void Start() {
        // Starts all three score values at zero, so the first animated change counts up from 0.
        displayScore = 0;
        currentScore = 0;
        collectTarget = 0;
        if (tm_score != null) {
            tm_score.text = "0";
        }
        else if (score != null) {
            score.text = "0"; //reset explicitly for testing...
        }

        if (fxParent == null) {
            // Without an assigned parent, effects go under this object's grandparent.
            fxParent = transform.parent.parent; //canvas element...
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Counting only runs while collecting is set; each frame moves displayScore one step.
        if (collecting) {
            updateScoreCollection();
        }
	}

    /// <summary>
    /// Prefers the TMP timer. The legacy timer must be set when tm_timer is not.
    /// </summary>
    public Vector3 getTimerPosition() {
        if (tm_timer != null) {
            return tm_timer.transform.position;
        }
        return timer.transform.position;
    }

    /// <summary>
    /// Uses Vector3.zero as the effect start position.
    /// </summary>
    public float setScore(float newScore, bool animated = false, string reason = "") {
        return setScore(newScore, animated, Vector3.zero, reason);
    }

    /// <summary>
    /// Returns the applied delta, or 0 when the new score is within Mathf.Epsilon of the current
    /// one.
    /// </summary>
    public float setScore(float newScore, bool animated, Vector3 atPos, string reason = "") {
        
        if(Mathf.Abs(currentScore - newScore) < Mathf.Epsilon) {
            return 0f; //no change, no delta
        }

        float scoreDelta = (newScore - currentScore);
        // currentScore jumps at once, while the text counts from its current displayScore toward
        // collectTarget, which has been moved by the delta.
        if (animated) {
                startCollecting(scoreDelta);
                spawnScoreDeltaEffect(scoreDelta, atPos, reason);

                currentScore = newScore;

        }
        else {
            // An immediate set aligns all three values. stopCollecting then ends any running count
            // and resets the text color to white.
            currentScore = newScore;
            displayScore = newScore;
            collectTarget = newScore;
            if (tm_score != null) {
                tm_score.text = Formatter.commaSep(Mathf.RoundToInt(displayScore));
            }
            else if (score != null) {
                score.text = Formatter.commaSep(Mathf.RoundToInt(displayScore));
            }
            stopCollecting();
        }

        return scoreDelta;        
    }

    /// <summary>
    /// Sets the score and spawns a label that floats up from the top edge of fromRect, while the
    /// score text counts. Unlike setScore, it compares the delta to exactly zero.
    /// </summary>
    public void setScoreAndFloatUpEffect(float newScore, Rect fromRect) {

        string content = "";
        float scoreDelta = (newScore - currentScore);
        if (scoreDelta == 0) {
            return;
        }

        currentScore = newScore;
        Color color = Colors.white();
        if (scoreDelta > 0) {
            content = "+" + Mathf.RoundToInt(scoreDelta).ToString();
            color = colorScoreAdd;
        }
        else {
            content = Mathf.RoundToInt(scoreDelta).ToString();
            color = colorScoreRemove;
        }

        DeviceMonitor.highFPS();
        startCollecting(scoreDelta);



        GameObject go = prefabPool.getInstance(scoreAddPrefab);
        go.transform.SetParent(fxParent, true);
        go.transform.localScale = Vector3.one;
        Graphic got = null;
        Text t = go.GetComponent<Text>();
        if (t != null) {
            t.text = content;
            t.color = color;
            got = t;
        }
        else {
            TMP_Text tm = go.GetComponent<TMP_Text>();
            if (tm != null) {
                tm.text = content;
                tm.color = color;
                got = tm;
            }
        }

        //overlapping fix
        float delay = 0f;
        // The timestamp records the request, not the delayed start. With minEffectTime 0.5, labels
        // at t=0, 0.1 and 0.2 get delays 0, 0.4 and 0.4, so they play at 0, 0.5 and 0.6.
        float timeGap = Time.timeSinceLevelLoad - lastEffectTime;
        lastEffectTime = Time.timeSinceLevelLoad;
        if(minEffectTime > timeGap) {
            delay = minEffectTime - timeGap;
        }

        //end overlapping fix

        Vector3 shiftUp = Vector3.up * floatUpDistance; 
        
        //spawns between exact center and edge of button...
        Vector3 fromPos = new Vector3(Mathf.Lerp(fromRect.xMin, fromRect.center.x, .25f), fromRect.yMax, 0f);
        // The label starts a quarter of the way from the rect's left edge to its center, on its
        // top edge. For xMin 0 and center 100, x is 25, and the label rises floatUpDistance from
        // there.
        Vector3 endPos = fromPos + shiftUp;
        Anims.Modes easeMode = Anims.Modes.EaseOut;

        StartCoroutine(Anims.scale(go.transform, scoreScaleMin, floatUpScaleMax, scoreScaleTime, delay, scoreScaleMode));

        StartCoroutine(Anims.move(go.transform, fromPos, endPos, scoreAnimTime, delay, easeMode));
        // Fades in, then waits scoreAnimTime minus scoreFadeTime (0.7 s) before fading out and
        // deactivating the instance.
        StartCoroutine(Anims.fadeIn(got, scoreFadeTime, delay, Anims.Modes.EaseInOut, () =>{
            float waitTime = scoreAnimTime - scoreFadeTime;
            StartCoroutine(Anims.fadeOut(got, scoreFadeTime, waitTime, Anims.Modes.EaseIn, () => {
                    go.SetActive(false);

            }));
        }));        
    }


    /// <summary>
    /// Builds the label text. For example, a delta of 12.4 with reason "combo" gives "+12 combo" in
    /// the add color, and -3 gives "-3" in the remove color.
    /// </summary>
    protected void spawnScoreDeltaEffect(float delta, Vector3 fromPos, string reason = "") {
        //this one spawns in 1 big graphic...

        string content = "";
        Color color = Colors.white();
        if (delta > 0) {
            content = "+" + Mathf.RoundToInt(delta).ToString();
            color = colorScoreAdd;
        }
        else {
            content = Mathf.RoundToInt(delta).ToString();
            color = colorScoreRemove;
        }

        if (reason != "") {
            content += " " + reason; 
        }
        // The score text's world rect is the target for the FlyToScore style. No label is spawned
        // if neither score field is set.
        if (tm_score != null) {
            spawnDeltaEffect(delta, content, color, fromPos, tm_score.transform.worldRect());
        }
        else if (score != null) {
            spawnDeltaEffect(delta, content, color, fromPos, score.transform.worldRect());
        }
        
    }

    /// <summary>
    /// Takes a pooled instance, writes text and color to whichever Text or TMP_Text it carries,
    /// applies the spacing delay, then runs the animation for the chosen style.
    /// </summary>
    protected void spawnDeltaEffect(float delta, string content, Color color, Vector3 fromPos, Rect toRect) {
        DeviceMonitor.highFPS();
        GameObject go = prefabPool.getInstance(scoreAddPrefab);
        go.transform.SetParent(fxParent, true);
        go.transform.localScale = Vector3.one;
        Graphic got = null;
        Text t = go.GetComponent<Text>();
        if (t != null) {
            t.text = content;
            t.color = color;
            got = t;
        }
        else {
            TMP_Text tm = go.GetComponent<TMP_Text>();
            if (tm != null) {
                tm.text = content;
                tm.color = color;
                got = tm;
            }
        }

        //overlapping fix
        float delay = 0f;
        float timeGap = Time.timeSinceLevelLoad - lastEffectTime;
        lastEffectTime = Time.timeSinceLevelLoad;
        if (minEffectTime > timeGap) {
            delay = minEffectTime - timeGap;
        }
        //end overlapping fix

        
        

        switch (delta > 0 ? scoreStyleGain : scoreStyleLoss) {
            // Positive deltas use scoreStyleGain; zero or negative deltas use scoreStyleLoss.
            case ScoreStyle.FlyToScore:
                animateDeltaFlyToScore(go, got, delay, fromPos, toRect);
            break;
            case ScoreStyle.SpringUp: 
                animateDeltaSpringUp(go, got, delay, fromPos);
            break;
            case ScoreStyle.SpringDown: 
                animateDeltaSpringDown(go, got, delay, fromPos);
            break;
        }
    }

    /// <summary>
    /// Moves the label from fromPos to a jittered point to the right of the score text while it
    /// shrinks from scoreScaleMax to 1. It then slides 30 units left over 0.5 s as it fades out,
    /// then deactivates.
    /// </summary>
    protected void animateDeltaFlyToScore(GameObject go, Graphic got, float delay, Vector3 fromPos, Rect toRect) {

        Vector3 pos1 = fromPos;

        Vector3 pos2 = new Vector3(Mathf.Lerp(toRect.xMin, toRect.center.x, 0.75f), toRect.center.y);
        pos2 += Vector3.up * Mathf.Lerp(-10f, 10f, UnityEngine.Random.value);
        pos2 += Vector3.right * Mathf.Lerp(scoreSideOffsetMin, scoreSideOffsetMax, UnityEngine.Random.value);

        Vector3 pos3 = pos2 - Vector3.right * 30f;

        
        StartCoroutine(Anims.scale(go.transform, scoreScaleMax, 1f, scoreAnimTime, delay, Anims.Modes.EaseOut));
        StartCoroutine(Anims.fadeIn(got, 0.2f, delay, Anims.Modes.EaseInOut));
        
        StartCoroutine(Anims.move(go.transform, pos1, pos2, scoreAnimTime, delay, scoreMoveMode, () => {
            StartCoroutine(Anims.move(go.transform, pos2, pos3, scoreAnimSlideTime, 0f, Anims.Modes.Linear));
            StartCoroutine(Anims.fadeOut(got, scoreAnimSlideTime, 0.05f, Anims.Modes.EaseIn, () => {

                go.Deactivate();

            }));
        }));
    }

    /// <summary>
    /// With angle 0, sin is 0 and cos is 1, so the offset is (0, floatDownDistance). That is (0,
    /// -100) by default, straight down.
    /// </summary>
    protected void animateDeltaSpringDown(GameObject go, Graphic got, float delay, Vector3 fromPos) {

        

        float angle = 0;
        Vector3 offset = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * floatDownDistance;

        

        Vector3 pos1 = fromPos;
        Vector3 pos2 = pos1 + offset;


        Anims.Modes moveMode = Anims.Modes.EaseOut;

        
        StartCoroutine(Anims.scale(go.transform, scoreScaleMin, scoreScaleMax, scoreScaleTime, delay, scoreScaleMode));
        StartCoroutine(Anims.move(go.transform, pos1, pos2, scoreAnimTime, delay, moveMode));

        StartCoroutine(Anims.fadeIn(got, scoreFadeTime, delay, Anims.Modes.EaseInOut, () => {

            float waitTime = scoreAnimTime - scoreFadeTime;
            StartCoroutine(Anims.fadeOut(got, scoreFadeTime, waitTime, Anims.Modes.EaseIn, () => {
                go.SetActive(false);
            }));
        }));   
    }

    /// <summary>
    /// Matches the spring-down motion but uses floatUpDistance, so the default offset is (0, 50),
    /// straight up.
    /// </summary>
    protected void animateDeltaSpringUp(GameObject go, Graphic got, float delay, Vector3 fromPos) {



        float angle = 0;
        Vector3 offset = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle)) * floatUpDistance;



        Vector3 pos1 = fromPos;
        Vector3 pos2 = pos1 + offset;


        Anims.Modes moveMode = Anims.Modes.EaseOut;


        StartCoroutine(Anims.scale(go.transform, scoreScaleMin, scoreScaleMax, scoreScaleTime, delay, scoreScaleMode));
        StartCoroutine(Anims.move(go.transform, pos1, pos2, scoreAnimTime, delay, moveMode));

        StartCoroutine(Anims.fadeIn(got, scoreFadeTime, delay, Anims.Modes.EaseInOut, () => {

            float waitTime = scoreAnimTime - scoreFadeTime;
            StartCoroutine(Anims.fadeOut(got, scoreFadeTime, waitTime, Anims.Modes.EaseIn, () => {
                go.SetActive(false);
            }));
        }));
    }

    /// <summary>
    /// Shares lastInfoEffectTime with spawnInfoEffect, so clock warnings and info messages are
    /// spaced against each other. It uses the score label prefab.
    /// </summary>
    private void spawnTimeEffect(string text) {
        DeviceMonitor.highFPS();

        //overlapping fix
        float delay = 0f;
        float timeGap = Time.timeSinceLevelLoad - lastInfoEffectTime;
        lastInfoEffectTime = Time.timeSinceLevelLoad;
        if (minInfoEffectTime > timeGap) {
            delay = minInfoEffectTime - timeGap; 
        }
        //end overlapping fix

        GameObject go = prefabPool.getInstance(scoreAddPrefab);
        go.transform.SetParent(fxParent, true); //? probably not...


        Graphic got = null;
        Text t = go.GetComponent<Text>();
        if (t != null) {
            t.text = text;
            t.color = Colors.white();
            got = t;
        }
        else {
            TMP_Text tm = go.GetComponent<TMP_Text>();
            if (tm != null) {
                tm.text = text;
                tm.color = Colors.white();
                got = tm;
            }
        }

        Rect worldRect = go.transform.parent.worldRect();
        Rect screenRect = go.transform.screenRect(Camera.main);
        // The message enters from the left and leaves to the right at a fixed height. For example,
        // a label 200 wide starts at x -300 and ends at x 300, with y equal to -0.25 times the
        // parent height.
        Vector3 startPos = new Vector3(-clockAnimDist * screenRect.width, worldRect.height * clockAnimOffsetY, 0f);
        Vector3 midPos = new Vector3(0f, startPos.y, 0);
        Vector3 endPos = new Vector3(-startPos.x, startPos.y, 0);
        
        StartCoroutine(Anims.fadeIn(got, 0.25f, delay, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.scale(go.transform, clockAnimScaleMin, clockAnimScaleMax, 0.25f, delay, Anims.Modes.EaseOut));
        StartCoroutine(Anims.move(go.transform, startPos, midPos, clockAnimTimeIn, delay, Anims.Modes.SpringTight, () => {
            DeviceMonitor.highFPS();
            // The exit move waits 0.5 s and lasts 0.5 s. Fade and shrink wait 0.75 s and last 0.25
            // s, so all three end 1 s after the label arrives at the middle.
            float delayTime = clockAnimDelay + clockAnimTimeOut * .5f;
            StartCoroutine(Anims.fadeOut(got, clockAnimTimeOut*.5f, delayTime, Anims.Modes.EaseIn));
            StartCoroutine(Anims.scale(go.transform, clockAnimScaleMax, clockAnimScaleMin, clockAnimTimeOut*.5f, delayTime, Anims.Modes.EaseIn));
            StartCoroutine(Anims.move(go.transform, midPos, endPos, clockAnimTimeOut, clockAnimDelay, Anims.Modes.EaseIn, () => {
                go.Deactivate();
            }));
        }));

    }

    /// <summary>
    /// color 0 gives white, 1 gives a hue-0 color from Colors.randomSat and randomVal, and any
    /// other value gives green. infoPrefab must carry a UI Text, since no TMP_Text lookup is done
    /// here.
    /// </summary>
    public void spawnInfoEffect(string text, int color = 0) {
        DeviceMonitor.highFPS();

        //overlapping fix
        float delay = 0f;
        float timeGap = Time.timeSinceLevelLoad - lastInfoEffectTime;
        lastInfoEffectTime = Time.timeSinceLevelLoad;
        if (minInfoEffectTime > timeGap) {
            delay = minInfoEffectTime - timeGap; //wait until timeGap is right...
        }
        //end overlapping fix

        GameObject go = prefabPool.getInstance(infoPrefab);
        go.transform.SetParent(fxParent, true); //? probably not...

        Text t = go.GetComponent<Text>();
        t.text = text;

        switch (color) {
            case 0:
                t.color = Colors.white();
                break;
            case 1:
                t.color = Color.HSVToRGB(0, Colors.randomSat, Colors.randomVal);
                break;
            default:
                t.color = Colors.green();
                break;
        }
        Rect worldRect = go.transform.parent.worldRect();
        Rect screenRect = go.transform.screenRect(Camera.main);
        Vector3 startPos = new Vector3(-infoAnimDist * screenRect.width, worldRect.height * infoAnimOffsetY,0f); //start off screen (left side only atm)
        Vector3 midPos = new Vector3(0f,startPos.y,0);
        Vector3 endPos = new Vector3(-startPos.x, startPos.y, 0);

        StartCoroutine(Anims.fadeIn(t, 0.25f, delay, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.scale(go.transform, infoAnimScaleMin, infoAnimScaleMax, 0.25f, delay, Anims.Modes.EaseOut));
        StartCoroutine(Anims.move(go.transform, startPos, midPos, infoAnimTimeIn, delay, Anims.Modes.SpringTight, () => {
            DeviceMonitor.highFPS();

            // The exit move waits 0.667 s and lasts 0.5 s, ending at 1.167 s. Fade and shrink wait
            // 0.917 s and last 0.25 s, so they end at the same moment.
            float waitTime = infoAnimDelay + infoAnimTimeOut*.5f;
            StartCoroutine(Anims.fadeOut(t, infoAnimTimeOut*.5f, waitTime, Anims.Modes.EaseIn));
            StartCoroutine(Anims.scale(go.transform, infoAnimScaleMax, infoAnimScaleMin, infoAnimTimeOut*.5f, waitTime, Anims.Modes.EaseIn));
            StartCoroutine(Anims.move(go.transform, midPos, endPos, infoAnimTimeOut, infoAnimDelay, Anims.Modes.EaseIn, () => {
                go.Deactivate();
            }));            
        }));     
    }

    /// <summary>
    /// Parents with worldPositionStays false, so the prefab keeps its own local layout. Making it
    /// the last sibling draws it above earlier effects under fxParent.
    /// </summary>
    public void spawnTimesUp(Action<Vector3> onDone = null) {
        DeviceMonitor.highFPS();
        Transform t = prefabPool.getInstance(timesUpPrefab).transform;
        t.SetParent(fxParent, false);
        t.SetAsLastSibling();
    }

    public void spawnOutOfMoves(Action<Vector3> onDone = null) {
        DeviceMonitor.highFPS();
        Transform t = prefabPool.getInstance(outOfMovesPrefab).transform;
        t.SetParent(fxParent, false);
        t.SetAsLastSibling();
    }

    public void spawnGameComplete(Action<Vector3> onDone = null) {
        DeviceMonitor.highFPS();
        Transform t = prefabPool.getInstance(gameCompletePrefab).transform;
        t.SetParent(fxParent, false);
        t.SetAsLastSibling();
    }

    /// <summary>
    /// Does nothing without a prefab. The world position is set after parenting, so it is not
    /// offset by the parent.
    /// </summary>
    public void spawnCelebrationPrefab(Vector3 pos) {
        if (cardCelebrationPrefab == null) {
            return;
        }
        Transform t = prefabPool.getInstance(cardCelebrationPrefab).transform;
        t.SetParent(fxParent, false);
        t.SetAsLastSibling();
        t.position = pos;
    }
    

    

    //=======================================
    // Score Collection
    //=======================================

    protected void startCollecting(float delta) {

        // Bigger changes count faster, so counting time grows slowly. 50 points at 50/s take 1 s,
        // 250 at 250/s take 1 s, and 1000 at 250/s take 4 s. collectTarget accumulates, so
        // overlapping changes add up.
        float percent;
        float scoreDelta = Mathf.Abs(delta);
        if(scoreDelta < collectionRateMin) {
            percent = 0f;
        }
        else if(scoreDelta > collectionRateMax) {
            percent = 1f;
        }
        else {
            percent = (scoreDelta - collectionRateMin) / (collectionRateMax - collectionRateMin);
        }
        collectionRate = Mathf.Lerp(collectionRateMin, collectionRateMax, percent);

        collectTarget += delta;
        collecting = true;
        if (tm_score != null) {
            tm_score.color = delta > 0 ? colorScoreAdd : colorScoreRemove;
        }
        else if(score != null) {
            score.color = delta > 0 ? colorScoreAdd : colorScoreRemove;
        }
    }

    /// <summary>
    /// Snaps the shown value to the target, so any overshoot from the last step is removed.
    /// </summary>
    private void stopCollecting() {
        if (tm_score != null) {
            tm_score.color = Colors.white();
        }
        else if (score != null) {
            score.color = Colors.white();
        }
        displayScore = collectTarget;
        collecting = false;
    }

    /// <summary>
    /// Moves displayScore by collectionRate times the frame time toward collectTarget. For example,
    /// 150/s at 0.016 s per frame gives 2.4 points per frame. Passing the target stops the count
    /// and snaps to it.
    /// </summary>
    protected void updateScoreCollection() {

        float points = collectionRate * Time.deltaTime;
        float delta = collectTarget - displayScore;

        if (delta < 0) {
            displayScore -= points;
            if (displayScore < collectTarget) {
                stopCollecting();
            }
            else {
                if (tm_score != null) {
                    tm_score.color = colorScoreRemove;
                }
                else if (score != null) {
                    score.color = colorScoreRemove;
                }
            }
        }
        else if (delta > 0) {
            displayScore += points;
            if (displayScore > collectTarget) {
                stopCollecting(); 
            }
            else {
                if (tm_score != null) {
                    tm_score.color = colorScoreAdd;
                }
                else if (score != null) {
                    score.color = colorScoreAdd;
                }
            }
        }
        else {
            // An exact match also ends the count and resets the color.
            stopCollecting();
        }

        // The text is written every frame, including the frame that snapped to the target, so it
        // shows the final rounded value.
        if (tm_score != null) {
            tm_score.text = Formatter.commaSep(Mathf.RoundToInt(displayScore));
        }
        else if (score != null) {
            score.text = Formatter.commaSep(Mathf.RoundToInt(displayScore));
        }
    }

    //=======================================
    //Colors
    //=======================================

    public virtual void setColors(Color colorText, Color colorBackground) {
        // Applies the same text color to timer, score and icons and one background color. The next
        // setTimer or score count will replace the timer and score colors.
        if (tm_timer != null) {
            tm_timer.color = colorText;
        }
        else if (timer != null) {
            timer.color = colorText;
        }
        timeIcon.color = colorText;
        timeBG.color = colorBackground;

        if (tm_score != null) {
            tm_score.color = colorText;
        }
        else if (score != null) {
            score.color = colorText;
        }
        scoreIcon.color = colorText;
        scoreBG.color = colorBackground;
    }
}
