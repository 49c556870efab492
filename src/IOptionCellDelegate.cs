using UnityEngine;

/// <summary>
/// Option cell delegate.
/// </summary>
public interface IOptionCellDelegate 
{	
	/// <summary>
	/// row is the index of the selected cell.
	/// </summary>
	void optionSelected( int row );
}
