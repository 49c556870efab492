using UnityEngine;

namespace TFHC_ForceShield_Shader_Sample
{
	/// <summary>
	/// Force shield impact detection.
	/// </summary>
	public class ForceShieldImpactDetection : MonoBehaviour
	{
		/// <summary>The lasting time of the flash.</summary>
		private float hitTime = 0.0f;

		/// <summary>The mat.</summary>
		private Material mat;

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start ()
		{
			// seach for the shader material
			mat = GetComponent<Renderer>().material;
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update ()
		{
			// check if flash effect is active
			if(hitTime > 0.0f)
			{
				// hitTime is in milliseconds: 500 fades to zero in half a second.
				hitTime -= Time.deltaTime * 1000.0f;
				
				// do not let the flash value drop below 0
				if(hitTime < 0.0f)
				{
					// Keeps the shader from receiving a negative flash value.
					hitTime = 0.0f;
				}
				
				//apply property to shader
				mat.SetFloat("_HitTime", hitTime);
			}
		}
		
		/// <summary>
		/// Raises the collision enter event.
		/// </summary>
		/// <param name="collision">Collision.</param>
		void OnCollisionEnter(Collision collision)
		{
			// set the HitPoint for all contacts
			foreach (var cc in collision.contacts)
			{
				// transform the hit position from world space to local space
				//(shader needs local pos for objects where we don't want to apply object transformation)
				mat.SetVector ("_HitPosition", transform.InverseTransformPoint ( cc.point ));
				
				//set flash value (for displaying hit point)
				hitTime = 500.0f;
				// With several contacts each one overwrites the last, so only the final contact's
				// position reaches the shader.
				mat.SetFloat("_HitTime", hitTime);
			}
		}
	}
}
