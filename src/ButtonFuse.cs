/*
 * Runs a countdown bar on a button. startFuse arms it, Update drains time on each unpaused frame,
 * the foreground image's width tracks the remaining fraction, and the done action runs once when
 * time reaches zero.
 */
#pragma warning disable 0162
using UnityEngine;
using UnityEngine.UI;
using System;


public class ButtonFuse : MonoBehaviour
{
	// CONSTANTS //

	public float time = 4f;

	public float timeMax = 4f;

	public bool timeFlowing;
	public bool timePaused;

	public float timeDelayDefault = 2f;
	
	public Image fuseFG;
	public Image fuseBG;
	
	// OBJECTS //
	
	private Action onDone;
	
	// PUBLIC METHODS //
	
	public void startFuse( float delay = 0f, Action actionOnDone = null )
	{
		timeFlowing = true;
		
		// The delay is added on top of timeMax, so with the defaults (4 s and 2 s) the bar stays
		// full for 2 s and then drains over 4 s.
		if (delay > 0)
			time = timeMax + delay;
		else
			time = timeMax + timeDelayDefault;

		onDone = actionOnDone;

		fuseFG.gameObject.SetActive(true);
		fuseBG.gameObject.SetActive(true);
		updateFuseGraphic(1.0f);
	}
	
	public void stopFuse()
	{
		timeFlowing = false;
	}
	
	public void reset()
	{
		// Only refills a partly drained bar; any leftover delay is kept, and a stopped fuse stays
		// stopped.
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
	
    // UNITY FUNCTIONS //

    void Awake()
    {
		fuseFG.gameObject.SetActive(false);
		fuseBG.gameObject.SetActive(false);
    }

	void Update()
	{
		if (timeFlowing && !timePaused)
		{
			updateFuse();
		}
	}
	
	// PRIVATE METHODS //
	
	void updateFuse()
	{
		time -= Time.deltaTime;
		if (time <= 0.0f)
		{
			timeFlowing = false;

			if (onDone != null)
				onDone.Invoke();
		}

		updateFuseGraphic(Mathf.Clamp01(time/timeMax));
	}
	
	void updateFuseGraphic(float pct)
	{
		RectTransform tr = fuseFG.rectTransform;
		
		// Zeroing offsetMax puts the right edge exactly at fraction pct of the parent's width.
		tr.anchorMax = new Vector2(pct,tr.anchorMax.y);
		tr.offsetMax = Vector2.zero;
	}
}
