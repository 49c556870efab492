/*
 * Animates one sprite particle that spins, shrinks, drifts and accelerates upward, and marks
 * itself dead once its scale reaches zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class Spark : MonoBehaviour
{
	public float RotateRate;
	public float Lifetime;
    public bool Alive = true;

    public Vector3 Move;
    public float VerticalRate = 20.0f;
    public float HorizontalDamp = 0.98f;

    void Awake()
    {
    }

    void Update()
    {
        if (Alive)
        {
            GetComponent<Image>().enabled = true;
            float scale = transform.localScale.x;
            // Starting from scale 1, the sprite vanishes after Lifetime seconds, so a Lifetime of
            // 8 shrinks it by 0.125 per second.
            scale -= Time.deltaTime/Lifetime;
            if (scale <= 0)
            {
                GetComponent<Image>().enabled = false;
                Alive = false;
                return;
            }
            transform.Rotate(Vector3.forward*Time.deltaTime*RotateRate);
            transform.localScale = new Vector3(scale,scale,scale);
            // Horizontal damping is applied per frame, so its strength depends on frame rate,
            // while vertical speed grows by VerticalRate per second.
            Move = new Vector3(Move.x*HorizontalDamp, Move.y+Time.deltaTime*VerticalRate, 0);
            transform.Translate(Move*Time.deltaTime, Space.World);
        }
    }
}
