/// <summary>
/// Callback for an action sheet: the chosen option index, or a cancel.
/// </summary>
public interface IActionSheetDelegate
{
	void actionSheetSelected(int index);
	void actionSheetCanceled();
}
