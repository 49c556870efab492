/*
 * Intro page that starts invisible and reveals its parts once, in order, with sounds. setupPage
 * clears hasAnimated and prepares everything at alpha 0. The first animated showPage prepares at 0
 * again and runs animatePage: the cube icon drops and spins in, each of animateObjs fades in in
 * turn, then the separator and button appear. Later animated shows do not replay the reveal until
 * setupPage runs again. Non-animated shows snap everything to full alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InstructionPageIntro : InstructionPage
{
	public Image cubeIcon;
	public Graphic[] animateObjs;

	public float animSpeed = 0.3f;
	public FTUEAudioModel audioModel;

	public override void setupPage()
	{
		hasAnimated = false;
		preparePage(0);
	}

	protected override void preparePage(float alpha)
	{
		base.preparePage(alpha);
		var color = Colors.white(alpha);
		if (cubeIcon != null)
			cubeIcon.color = color;
		separator.color = Colors.white (alpha * 0.4f);

		if (animateObjs.Length > 0)
		{
			foreach (var anim in animateObjs)
			{
				if (anim == null)
					continue;
				// Text and Image are tinted directly. Any other Graphic falls back to a
				// CanvasGroup on the same object, if it has one.
				if (anim is Text)
				{
					(anim as Text).color = color;
				}
				else if (anim is Image)
				{
					(anim as Image).color = color;
				}
				else {
					var group = anim.GetComponent<CanvasGroup>();
					if (group != null)
					{
						group.alpha = alpha;
					}
				}
			}
		}
	}

	public override void showPage(bool animated)
	{
		// The base runs first, so hideObjs and showObjs are handled in both modes before the
		// intro-specific state.
		base.showPage(animated);
		if (animated)
		{
            if (!hasAnimated)
            {
				hasAnimated = true;
				preparePage(0);
				StartCoroutine(animatePage());
            }
		}
		else
        {
			preparePage(1);
        }
	}

	IEnumerator animatePage()
	{
		if (cubeIcon != null)
		{
			var endPos = cubeIcon.transform.localPosition;
			// The icon starts 50 units higher and at -360° on z, so the lerp turns it one full
			// rotation back to 0 over animSpeed × 2, which is 0.6 s by default. Alpha reaches 1
			// halfway through, because pct × 2 is clamped.
			var startPos = endPos + new Vector3(0, 50, 0);
			var endRot = Vector3.zero;
			var startRot = new Vector3(0, 0, -360f);
			var iconGroup = cubeIcon.gameObject.GetComponent<CanvasGroup>();
			StartCoroutine(Anims.interp(animSpeed * 2, 0, Anims.Modes.EaseInOut, (pct) =>
			{
				iconGroup.alpha = Mathf.Clamp01(pct * 2f);
				cubeIcon.transform.localPosition = Vector3.Lerp(startPos, endPos, pct);
				cubeIcon.transform.eulerAngles = Vector3.Lerp(startRot, endRot, pct);

			}));
			StartCoroutine(Anims.scale(cubeIcon.transform, 0, 1, 1, 0, Anims.Modes.Spring));
			audioModel.PlayDelayed(audioModel.revealIcon, 0);
			StartCoroutine(Anims.fadeIn(cubeIcon, animSpeed, 0, Anims.Modes.EaseInOut));
			// Holds the text reveals back for animSpeed × 3, which is 0.9 s by default.
			yield return new WaitForSeconds(animSpeed * 3);
		}
		if (animateObjs.Length > 0)
		{
			// Each object is staggered by animSpeed, so three objects take 0.9 s with the default.
			foreach (var anim in animateObjs)
			{
				audioModel.PlayDelayed(audioModel.revealText, 0);
				StartCoroutine(Anims.fadeIn(anim, animSpeed, 0));
				
				yield return new WaitForSeconds(animSpeed);
			}
		}
		audioModel.Play(audioModel.revealButton, 0);
		// Brings the separator to alpha 0.4, the same value preparePage(1) uses.
		StartCoroutine(Anims.color(separator, separator.color.alpha(0.4f), animSpeed, 0));
		StartCoroutine(Anims.fadeIn(button.gameObject, animSpeed, 0));
	}
}
