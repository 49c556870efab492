using UnityEngine;

namespace TFHC_Shader_Samples
{
	/// <summary>
	/// Highlight animated.
	/// </summary>
	public class highlightAnimated : MonoBehaviour
	{
		/// <summary>The mat.</summary>
		private Material mat;

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start ()
		{
			// cache component
			mat = GetComponent<Renderer> ().material;
		}

		/// <summary>
		/// Raises the mouse enter event.
		/// </summary>
		void OnMouseEnter ()
		{
			// when the mouse enters the game object
			switchhighlighted (true);
		}

		/// <summary>
		/// Raises the mouse exit event.
		/// </summary>
		void OnMouseExit ()
		{
			// when the mouse exits the game object
			switchhighlighted (false);
		}

		/// <summary>
		/// Switchhighlighted the specified highlighted.
		/// </summary>
		/// <param name="highlighted">If set to <c>true</c> highlighted.</param>
		private void switchhighlighted (bool highlighted)
		{
			// change the shader float
			mat.SetFloat ("_Highlighted", highlighted ? 1.0f : 0.0f);
		}

	}
}
