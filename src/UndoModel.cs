/*
 * Names two undo action kinds; its three private methods are empty.
 */
using UnityEngine;

public class UndoModel
{
	public enum Actions
	{
		MoveCard,
		MoveStack
	}

	private void saveAction()
	{
	}

	private void clearAction()
	{
	}

	private void getAction()
	{
	}
}
