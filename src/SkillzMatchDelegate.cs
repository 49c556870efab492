// Represents the Skillz match delegate methods that are triggered when a multiplayer match is started or ended (via skillz:// url navigation).
public interface SkillzMatchDelegate {
	
	// Method that is called when a multiplayer match has begun. The passed <see cref="SkillzSDK.Match"/> holds the match
	// data that can be used to create the necessary GameState to begin match play.
	// matchInfo - local variable that represents all the pertinent match data that can be used to create the game state to start match play.
	void matchWillBegin (SkillzSDK.Match matchInfo);

	// Method that is called (via skillz:// deeplink navigation) when a player has exited the Skillz container / game controller in match,
	// thus causing match to end, and the player to exit Skillz container. At this point, any
	// network connection close functionality can be called to unregister any data-receiving and match result reporting callbacks.
	void skillzWillExit ();
}
