/// <summary>
/// Tells the owner when the audio panel opens or closes.
/// </summary>
public interface IAudioPanelDelegate
{
	// audio panel shown
	void audioPanelShown();
	// audio panel hidden
	void audioPanelHidden();
}
