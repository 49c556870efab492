/*
 * Fills the area with a looping shower of suit sprites and smaller sparks. After an initial delay,
 * a coroutine creates the objects one at a time at a fixed interval. Update then resets any object
 * whose Spark has died, so the same pool recycles forever without destroying anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SparkThrower : MonoBehaviour
{
    public GameObject SparkPrefab;
    public Sprite[] SparkSprites;

    public float SpeedVariance = 500.0f;
    public float PositionVariance = 200.0f;
    public float SparkLifetimeScale = 6.0f;
    public float SuitLifetimeScale = 8.0f;
    public float VerticalRate = 55.0f;
    public float HorizontalDamp= 0.995f;
    public float InitialDelay = 2.0f;

    public int SparksPerSuit = 2;
    public int SparkSets = 3;

    List<GameObject> sparks;

    void Awake()
    {
        sparks = new List<GameObject>();
        StartCoroutine(spawnSparks());
    }

    IEnumerator spawnSparks( )
    {
        // With the defaults, 3 sets × 4 suits × (1 suit + 2 sparks) = 36 objects, and interval =
        // (6 + 8) × 0.75 / 36 ≈ 0.29 s, so spawning spans about 10.5 s.
        int setSize = SparkSets*4*(1 + SparksPerSuit);
        float interval = (SparkLifetimeScale+SuitLifetimeScale)*.75f/setSize;
        yield return new WaitForSeconds(InitialDelay);
        for (int j = 0; j < SparkSets; j++)
        {
            for (int i = 0; i < 4; i++)
            {
                // Suits use sprites 0 to 3 and sparks use sprite 4, so the array needs at least
                // five entries.
                SpawnSuit(i);
                yield return new WaitForSeconds(interval);
                for (int k = 0; k < SparksPerSuit; k++)
                {
                    SpawnSpark();
                    yield return new WaitForSeconds(interval);
                }
            }
        }
        
    }

    void SpawnSpark()
    {
        GameObject sparkObj = Instantiate(SparkPrefab) as GameObject;
        sparkObj.GetComponent<Image>().sprite = SparkSprites[4];
        RectTransform sparkRect = sparkObj.GetComponent<RectTransform>();
        sparkRect.sizeDelta = new Vector2(64, 64);
        sparkRect.SetParent(transform);
        // Lifetime falls between one and two times the scale: 6 to 12 s for sparks and 8 to 16 s
        // for suits.
        sparkObj.GetComponent<Spark>().Lifetime = Random.value*SparkLifetimeScale+SparkLifetimeScale;
        ResetSpark(sparkObj);
        sparks.Add(sparkObj);
    }

    void SpawnSuit(int i)
    {
        GameObject sparkObj = Instantiate(SparkPrefab) as GameObject;
        sparkObj.GetComponent<Image>().sprite = SparkSprites[i];
        RectTransform sparkRect = sparkObj.GetComponent<RectTransform>();
        sparkRect.sizeDelta = new Vector2(128, 128);
        sparkRect.SetParent(transform);
        sparkObj.GetComponent<Spark>().Lifetime = Random.value * SuitLifetimeScale+SuitLifetimeScale;
        ResetSpark(sparkObj);
        sparks.Add(sparkObj);
    }

    void ResetSpark(GameObject sparkObj)
    {
        Spark script = sparkObj.GetComponent<Spark>();
        script.VerticalRate = VerticalRate;
        script.HorizontalDamp = HorizontalDamp;
        sparkObj.transform.localScale = Vector3.one;
        float halfPosVar = PositionVariance*0.5f;
        // With PositionVariance 200, x starts between -100 and 100 and y between -50 and 50 around
        // the thrower.
        sparkObj.transform.localPosition = new Vector3(Random.value*PositionVariance-halfPosVar, 0.5f*(Random.value*PositionVariance-halfPosVar), 0);
        float halfSpeedVar = SpeedVariance*0.5f;
        // With the default speed variance, x speed falls between -250 and 250 and y speed between
        // -150 and 150, and spin falls between -100 and 100 degrees per second.
        script.Move = new Vector3(Random.value*SpeedVariance-halfSpeedVar,0.6f*(Random.value*SpeedVariance-halfSpeedVar), 0);
        script.RotateRate = Random.value*200-100;
        script.Alive = true;
    }

	void Update()
    {
        foreach (GameObject sparkObj in sparks)
        {
            if (!sparkObj.GetComponent<Spark>().Alive)
            {
                // Reset
                ResetSpark(sparkObj);
            }
        }
	}
}
