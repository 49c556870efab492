/*
 * Throws from Update on purpose to produce crash reports: the first exception comes on the 1001st
 * Update, then the counter resets to 60, so later ones come every 61st Update.
 */
using UnityEngine;
using System;
using Firebase.Analytics;

public class CrashlyticsTester : MonoBehaviour
{
    int updatesBeforeException;

    // Use this for initialization
    void Start()
    {
        updatesBeforeException = 1000;
    }

    // Update is called once per frame
    void Update()
    {
        throwExceptionEvery60Updates();
    }

    void throwExceptionEvery60Updates()
    {
        if (updatesBeforeException > 0)
        {
            updatesBeforeException--;
        }
        else
        {
            updatesBeforeException = 60;
            Debug.Log("Causing exception, check Crashlytics for report.");
            throw new Exception("test exception please ignore");
        }
    }
}
