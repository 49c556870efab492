/*
 * Lets a view ask the game controller to save or start a new game.
 */
using UnityEngine;

public interface IGameControllerDelegate
{
	void saveGame();
	void startNewGame();
}
