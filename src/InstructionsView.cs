/*
 * Shows a paged set of instruction pages over the screen, then hides it and tells the delegate
 * when it is done. showInstructions hides the CanvasGroups of hideObjs, sets up each page, jumps
 * the scroll view to page 0 and animates that page. The scroll view calls pageUpdated when the
 * page changes, and the new page is animated. hideInstructions fades the view out while bringing
 * hideObjs back, then deactivates the view and calls instructionsDone.
 */
using UnityEngine;

public interface IInstructionViewDelegate {
	void instructionsDone();
}

public class InstructionsView : MonoBehaviour, IPagedScrollDelegate {
	public IInstructionViewDelegate viewDelegate;
	public PagedScrollView scrollView;
	public InstructionPage[] pages;
	public GameObject[] hideObjs;
	public FTUEAudioModel audioModel;
	CanvasGroup[] hideGroups;
	

	public void showInstructions(IInstructionViewDelegate del = null) {
		viewDelegate = del;
		gameObject.SetActive(true);
		gameObject.GetComponent<CanvasGroup>().alpha = 1;
		var hideLen = hideObjs.Length;
		if (hideLen > 0) {
			// The CanvasGroups are cached on the first call only. Entries stay null for objects
			// that have no CanvasGroup and are skipped later.
			if (hideGroups == null) {
				hideGroups = new CanvasGroup[hideLen];	
				for (var i=0; i<hideLen; i++) {
					hideGroups[i] = hideObjs[i].GetComponent<CanvasGroup>();
				}
			}
			
			for (var i=0; i<hideLen; i++) {
				if (hideGroups[i] != null) {
					hideGroups[i].alpha = 0;
				}
			}
		}

		for (var i=0; i<pages.Length; i++) {
			pages[i].setupPage();
		}
		// The delegate is set before the jump, so page changes during it reach pageUpdated.
		scrollView.pageDelegate = this;
		scrollView.setPage(0,false);
		pages[0].showPage(true);
        audioModel.Play(audioModel.helpShown, 0);
	}
	public void hideInstructions() {
		if (!gameObject.activeInHierarchy) {
			return;
		}
        audioModel.Play(audioModel.helpHide, 0);
		var hideLen = hideObjs.Length;
		var mainGroup = gameObject.GetComponent<CanvasGroup>();
		// Over 0.3 s the view fades from 1 to 0 while hidden groups rise toward 1. Max keeps a
		// group that is already more visible from dimming. This relies on hideGroups having been
		// built by an earlier showInstructions.
		StartCoroutine(Anims.interp(0.3f, 0, Anims.Modes.EaseInOut, (pct) => {
			for (var i=0; i<hideLen; i++) {
				if (hideGroups[i] != null) {
					hideGroups[i].alpha = Mathf.Max(hideGroups[i].alpha,pct);
				}
			}
			mainGroup.alpha = 1-pct;
		}, null, () => {
			gameObject.Deactivate();
			if (viewDelegate != null) {
				viewDelegate.instructionsDone();	
			}
		}));
	}
	
	public void pageUpdated(int page)
	{
		// Page indexes outside pages, and null entries, are ignored.
		if (pages.Length > page && pages[page] != null)
		{
			pages[page].showPage(true);
            audioModel.Play(audioModel.pageChanged, 0);
		}
	}
	
}
