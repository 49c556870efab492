/// <summary>
/// Receives notice when an ad is shown, is hidden, or fails.
/// </summary>
public interface IAdDisplayDelegate
{
	void adShown();
	void adHidden();
	void adFailed();
}
