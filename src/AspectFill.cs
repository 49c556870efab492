using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adjust size of an image so it fills the width of its parent
/// </summary>
public class AspectFill : MonoBehaviour
{
	private Image img;

	public void SetScaleToFill()
	{
		// only care about images
		if (img == null)
		{
			img = gameObject.GetComponent<Image>();
		}
		if (img == null)
		{
			return;
		}

		// local size
		RectTransform rt = (RectTransform)transform;
		Rect rMine = transform.worldRect();
		// global size
		Rect rParent = transform.parent.worldRect();

		int wSrc = img.sprite.texture.width;
		int hSrc = img.sprite.texture.height;

		float aspectSrc = ((float)wSrc) / ((float)hSrc);

		// two conditions
		if (rMine.height * aspectSrc < rParent.width)
		{
			// parent is wider than height, height fits
			// shrink height...

			var asrc = gameObject.GetComponent<AspectRatioFitter>();
			if ((bool)asrc)
			{
				// Disabled so it doesn't resize the rect over the offsets set below.
				asrc.enabled = false;
			}

			float width = ((RectTransform)transform.parent).rect.width;
			// Height follows the parent's width at the texture's aspect: 400 wide at 2:1 gives
			// 200.
			float height = width / aspectSrc;

			var diff = height - ((RectTransform)transform.parent).rect.height;

			// Moves the bottom edge by the height difference. Top and sides stay at their anchors.
			rt.offsetMin = new Vector2(0, -diff);
			rt.offsetMax = new Vector2(0, 0);
		}
	}
}
