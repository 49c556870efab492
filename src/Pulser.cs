using UnityEngine;

public class Pulser : MonoBehaviour {

    public float speed = 1;
    public Vector3 scaleMin, scaleMax;

    private void Update()
    {
        // The sine is mapped from -1..1 to 0..1, so the scale swings between scaleMin and scaleMax.
        float s = (Mathf.Sin(Time.timeSinceLevelLoad * speed) + 1f) * 0.5f;
        transform.localScale = Vector3.LerpUnclamped(scaleMin, scaleMax, s);
    }
}
