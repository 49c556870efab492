using UnityEngine;

/// <summary>
/// The owner is expected to hide the view and resume play.
/// </summary>
public interface IPauseViewDelegate
{
	// hide our view, and resume
	void hidePauseView();
}
