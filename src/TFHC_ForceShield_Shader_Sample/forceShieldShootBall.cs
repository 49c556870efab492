using UnityEngine;

namespace TFHC_ForceShield_Shader_Sample
{
	/// <summary>
	/// Force shield shoot ball.
	/// </summary>
	public class ForceShieldShootBall : MonoBehaviour
	{
		/// <summary>The bullet.</summary>
		public Rigidbody bullet;

		/// <summary>The origshoot.</summary>
		public Transform origshoot;

		/// <summary>The speed.</summary>
		public float speed = 1000.0f;

		/// <summary>The distance.</summary>
		private float distance = 10.0f; 

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update () 
		{
			// On Button press shoot a ball from the turret
			if (Input.GetButtonDown("Fire1"))
			{
				// Get position on screen of shooting event and set z coordinate to 10 
				// meters in order to retrieve the world coordinates x and y from the screen.
				Vector3 screen_pos = new Vector3 (Input.mousePosition.x, Input.mousePosition.y, distance);
				
				// Convert the from screen to world coordinates
				screen_pos = Camera.main.ScreenToWorldPoint (screen_pos);
				
				
				// Create bullet to shoot
				var bulletInstance = Instantiate (bullet,transform.position, Quaternion.identity) as Rigidbody;
				
				// Look at the shot position
				bulletInstance.transform.LookAt (screen_pos);
				
				// Add impulse to start the ball flying
				bulletInstance.AddForce(bulletInstance.transform.forward*speed);
			}
		}
	}
}
