/*
 * Extends the game timer view with a completed-stacks counter shown as "done / max" and an
 * optional floating "+n" effect at a given position. `setMaxStacks` sets the total and resets the
 * count to 0 without animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpiderGameTimerView: GameTimerView {
    public Text stackLabel;
    public Image stackIcon;

    public int stacksDone;
    public int stacksMax;

    void Start() {
        displayScore = 0;
        currentScore = 0;
        score.text = "0";

        stackLabel.text = "-";
    }

    void Update() {
        if (collecting) {
            this.updateScoreCollection();
        }
    }

    //-----------------------------------------------------
    // Stacks
    //-----------------------------------------------------
    public void setStacks(int newStacks, bool animated, Vector3 atPos) {
        // The change is measured against the previous count; going from 2 to 3 of 8 shows "3 / 8"
        // and, when animated, "+1".
        int delta = newStacks - this.stacksDone;
        this.stacksDone = newStacks;

        this.stackLabel.text = newStacks.ToString() + " / " + this.stacksMax;
        
        if (animated) {
            spawnStackDeltaEffect(delta, atPos);
        }
    }

    public void setMaxStacks(int stacks) {
        this.stacksMax = stacks;
        this.setStacks(0, false, Vector3.zero);
    }

	void spawnStackDeltaEffect(float delta, Vector3 fromPos) {
		// The delta is rounded and always gets a "+" prefix before being drawn towards the stack
		// label's world rectangle.
		string deltaText = "+" + Mathf.RoundToInt(delta).ToString();
		Color deltaColor = Colors.green(1f);
        spawnDeltaEffect(delta, deltaText, deltaColor, fromPos, this.stackLabel.transform.worldRect());
	}
}
