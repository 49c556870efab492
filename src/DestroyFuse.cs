/*
 * Counts down timeToLive seconds from each enable, then destroys or deactivates its object.
 * Because the reset happens in OnEnable, a deactivated object restarts its countdown when it is
 * reactivated.
 */
using UnityEngine;

public class DestroyFuse : MonoBehaviour {

    public float timeToLive = 1f;
    public bool deactivateInsteadOfDestroy = false;

    private float timeRemain = 1f;

    private void OnEnable()
    {
        timeRemain = timeToLive;
    }

    private void Update()
    {
        timeRemain -= Time.deltaTime;
        if ( timeRemain < 0 )
        {
            if ( deactivateInsteadOfDestroy ) { gameObject.SetActive(false); }
            else { Destroy(gameObject); }
        }
    }
}
