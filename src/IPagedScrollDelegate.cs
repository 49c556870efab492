using UnityEngine;

public interface IPagedScrollDelegate
{	// when our page changes
	/// <summary>
	/// page is the new page index after scrolling.
	/// </summary>
	void pageUpdated(int page);
}
