/*
 * Counts down a fuse in a coroutine, shows the remaining fraction as an image fill, and invokes a
 * done action when time runs out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class ImageFuse : MonoBehaviour
{
	// CONSTANTS //

	public float timeDelayDefault = 0f;

    public float time = 4f;
	public bool burnDown = true;

    public float timeMax = 4f;

    public bool timeFlowing;
	public bool timePaused;

	// COMPONENTS //

	public Image fuseImage;

	public GameObject fuseParent;

    // OBJECTS //

    private Action onDone;

    // PUBLIC METHODS //

    public void startFuse( Action actionOnDone = null )
    {
        // Reuses the last duration as the new duration and adds the default delay.
        startFuse(timeMax, timeDelayDefault, actionOnDone);
    }

    public void startFuse(float duration, float delay, Action actionOnDone)
    {
        timeMax = duration;
        time = timeMax + delay;

        onDone = actionOnDone;

        fuseParent.Activate();
        updateFuseGraphic( 1.0f );

        // Stopping existing coroutines first keeps only one countdown running after repeated
        // starts.
        StopAllCoroutines();
        StartCoroutine(updateFuse());
    }

    public void stop(bool resetTime = true)
    {
        timeFlowing = false;
        // Killing the coroutine means the done action never fires for this run.
        StopAllCoroutines();

        if (resetTime)
            reset();
    }

    public void reset()
    {
        if ( time < timeMax )
        {
            time = timeMax;
        }
    }

	public void pause()
	{
		timePaused = true;
	}
	
	public void resume()
	{
		timePaused = false;
	}

    // PRIVATE METHODS //

	IEnumerator updateFuse()
	{
        timeFlowing = true;
        while (time > 0)
        {
            if (!timePaused && timeFlowing)
            {
                time -= Time.deltaTime;
            }
            updateFuseGraphic(Mathf.Clamp01(time / timeMax));
            yield return null;
        }
        
        if (onDone != null)
            onDone.Invoke();
	}

	void updateFuseGraphic(float pct)
	{
		// With burnDown the fill empties as time passes, and otherwise it fills up, so at pct 0.25
		// the fill is 0.25 or 0.75.
		if (burnDown)
			fuseImage.fillAmount = pct;
		else
			fuseImage.fillAmount = 1.0f - pct;
	}
}
