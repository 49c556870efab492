using UnityEngine;

public class Pulser : MonoBehaviour {

    public float speed = 1;
    public Vector3 scaleMin, scaleMax;

    private void Update()
    {
        // The sine runs from -1 to 1, so with LerpUnclamped the scale swings past scaleMin by the
        // same amount it reaches scaleMax.
        float s = Mathf.Sin(Time.timeSinceLevelLoad * speed);
        transform.localScale = Vector3.LerpUnclamped(scaleMin, scaleMax, s);
    }
}
