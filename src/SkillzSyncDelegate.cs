using System;

// Represents the Skillz match delegate methods that are called in addition to the basic matchWillBegin / skillzWillExit methods. In this
// variation of the match delegate, Skillz will handle network connection, but it up to the match developer to code any / all delegate
// methods that should be run for any network related issues that may arise (disconnection, player left, reconnect etc). 
public interface SkillzSyncDelegate : SkillzMatchDelegate {

	// Method that is called when the match is completed, (either by one player ending before the other, or both players ending at the
	// same time naturally). This can be used to analyze game state, or re-submit scores, etc.
	void OnMatchCompleted ();

	// This should be implemented by the client, and can be used to do things with any data that is received over the network
	// while in the Skillz container. The value, namely, will return a byte array of arbitrary data.
	// It is up to the Skillz match developer to make sure that the size, number, and packet sync of data is
	// followed correctly such that the byte[] can be unpacked into its actual encapsulated data values.
	void OnDidReceiveData (byte[] value);

	/// <summary>
	/// Called when the local device loses its connection during a synchronous match.
	/// </summary>
	void OnCurrentPlayerHasLostConnection ();

	/// <summary>
	/// Called when the local device regains its connection, letting the game resume syncing.
	/// </summary>
	void OnCurrentPlayerHasReconnected ();

	// In the synchronous match delegate (real-time game), it is the responsibility of
	// the client to perform an action when the current player has left the match.
	void OnCurrentPlayerHasLeftMatch ();

	// Called when the opponent has lost connection to the match, so that the current player can be informed.
	void OnOpponentHasLostConnection (UInt64 playerId);

	// Called when the opponent has rejoined the match, so that the current player can be informed.
	void OnOpponentHasReconnected (UInt64 playerId);

	// Called when the opponent has left the match, so that the current player can be informed.
	void OnOpponentHasLeftMatch (UInt64 playerId);
}
