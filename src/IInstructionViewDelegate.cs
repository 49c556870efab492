/*
 * Notified when the instruction view reports that its instructions are done.
 */
using UnityEngine;

public interface IInstructionViewDelegate
{
	void instructionsDone();
}
