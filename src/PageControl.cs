/*
 * Keeps one page-indicator child per page and colors the current one.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageControl : MonoBehaviour
{
	/// <summary>
	/// Starts at -1 so the first setPageCount call, even with 0, is never skipped as unchanged.
	/// </summary>
	public int numPages = -1;
	public int page;
	public GameObject pagePrefab;
	public Color inactivePageColor;
	public Color activePageColor;

	public void setPageCount (int newNumPages)
	{
		if (numPages == newNumPages) {
			return;
		}
		numPages = newNumPages;
		int childCount = transform.childCount;
		if (numPages > childCount) {
			// Add more
			for (int i = childCount; i < numPages; i++) {
				GameObject child = Instantiate (pagePrefab) as GameObject;
				child.transform.SetParent (transform);
				child.transform.localScale = Vector3.one;
			}
		} else if (numPages < transform.childCount) {
			// Trim off extras
			int table = childCount - numPages;
			// Removes the surplus from the first children in hierarchy order: 5 children and 2
			// pages destroy the first 3.
			foreach (Transform child in transform) {
				Destroy (child.gameObject);
				table--;
				if (table <= 0) {
					break;
				}
			}
		}
	}

	public void setPage (int newPage)
	{
		page = newPage;
		int i = 0;
		// Only children with an Image advance the index, so page counts Image children; an
		// out-of-range page leaves every indicator inactive.
		foreach (Transform child in transform) {
			Image img = child.gameObject.GetComponent<Image> ();
			if (img != null) {
				img.color = i == page ? activePageColor : inactivePageColor;
				i++;
			}
		}
	}
}
