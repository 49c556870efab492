/*
 * Base behaviour for one instruction page. setupPage sets the colours of the texts, separator and
 * button. showPage fades out or snaps off the CanvasGroups of hideObjs and fades in or snaps on
 * those of showObjs. Subclasses override both methods.
 */
using UnityEngine;
using UnityEngine.UI;

public class InstructionPage : MonoBehaviour
{
	public Text title;
	public Text subtitle;
	public Text body;
	public Image separator;
	public Button button;
	public GameObject[] hideObjs;
	public GameObject[] showObjs;
	public bool hasAnimated;

	public virtual void setupPage()
	{
		preparePage(1);
	}

	/// <summary>
	/// Title and body get the full alpha, the subtitle gets two thirds of it and the separator 0.4
	/// of it; for example, alpha 1 gives the subtitle 0.667. Title, subtitle and body may be null.
	/// Separator and button must be assigned, and button needs a CanvasGroup.
	/// </summary>
	protected virtual void preparePage(float alpha)
	{
		var color = Colors.white(alpha);
		if (title != null)
			title.color = color;
		if (subtitle != null)
			subtitle.color = Colors.white(alpha * 0.667f);
		if (body != null)
			body.color = color;

		separator.color = Colors.white(alpha * 0.4f);

		button.GetComponent<CanvasGroup>().alpha = alpha;
	}

	public virtual void showPage(bool animated)
	{
		// The animated path starts 0.1 s fades only for groups that are not already at their
		// target. Both paths skip objects without a CanvasGroup.
		if (animated)
		{
			if (hideObjs.Length > 0)
			{
				foreach (var obj in hideObjs)
				{
					var group = obj.GetComponent<CanvasGroup>();
					if (group != null)
					{
						if (group.alpha > 0)
						{
							StartCoroutine(
							Anims.fadeOut(obj, 0.1f));
						}
					}
				}
			}
			if (showObjs.Length > 0)
			{
				foreach (var obj in showObjs)
				{
					var group = obj.GetComponent<CanvasGroup>();
					if (group != null)
					{
						if (group.alpha < 1)
						{
							StartCoroutine(
							Anims.fadeIn(obj, 0.1f));
						}
					}
				}
			}
		}
		else
		{
			if (hideObjs.Length > 0)
			{
				foreach (var obj in hideObjs)
				{
					var group = obj.GetComponent<CanvasGroup>();
					if (group != null)
						group.alpha = 0;
				}
			}
			if (showObjs.Length > 0)
			{
				foreach (var obj in showObjs)
				{
					var group = obj.GetComponent<CanvasGroup>();
					if (group != null)
						group.alpha = 1;
				}
			}
		}

	}
}
