using UnityEngine;

namespace TFHC_ForceShield_Shader_Sample
{
	/// <summary>
	/// Force shield destroy ball.
	/// </summary>
	public class ForceShieldDestroyBall : MonoBehaviour
	{
		/// <summary>The lifetime.</summary>
		public float lifetime = 5.0f;

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start ()
		{
			// Destroy balls after they fall (or collide with the shield)
			Destroy (gameObject, lifetime);
		}
	}
}
