/*
 * Creates the default Firebase app and makes sure its dependencies are present before subscribing
 * to messaging events and logging an app-open event. Start creates the app, calls
 * InitializeFirebaseAndStart, and then polls firebaseInitialized once per frame. That flag is set
 * from a task continuation, either directly or after FixDependenciesAsync. While it waits, the
 * loop logs the fix task's status.
 */
using UnityEngine;
using System.Collections;
using Firebase.Analytics;
using Firebase;
using System.Collections.Generic;
using System.Threading.Tasks;

public class FirebaseInit : MonoBehaviour
{
    bool firebaseInitialized = false;
    Task initTask;

    IEnumerator Start()
    {
        Debug.Log("FirebaseInit start initialization.");
        AppOptions appOptions = new AppOptions();
        var app = Firebase.FirebaseApp.DefaultName;
        Firebase.FirebaseApp.Create(appOptions, app);
        Firebase.FirebaseApp.LogLevel = Firebase.LogLevel.Debug;

        InitializeFirebaseAndStart();
        while (!firebaseInitialized)
        {
            // initTask is set only when dependencies needed fixing; otherwise there is nothing to
            // report and the loop just waits a frame.
            if (initTask != null)
            {
				Debug.Log("Firebase task status: "
						 + (initTask.IsCanceled ? "Canceled"
				  			: initTask.IsCompleted ? "Completed"
				  			: initTask.IsFaulted ? "Faulted"
			      			: "?"));
				if (initTask.IsFaulted) {
			  		Debug.Log("Exception was " + initTask.Exception.Message);
				}
			}
            yield return null;
        }

        Debug.Log("Firebase initialized!");

        Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
        Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
        Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventAppOpen);
    }

    private void InitializeFirebaseAndStart() {
        DependencyStatus dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (dependencyStatus != Firebase.DependencyStatus.Available) {
            Debug.Log("Firebase dependencies not available.  Fixing.");
            initTask = Firebase.FirebaseApp.FixDependenciesAsync();
            // The continuation runs whether the fix succeeded or faulted, so a second
            // CheckDependencies call, not the task, decides the outcome.
            initTask.ContinueWith(task => {
                dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
                if (dependencyStatus == Firebase.DependencyStatus.Available) {
                    InitializeFirebaseComponents();
                } else {
                    Debug.LogError(
                        "Could not resolve all Firebase dependencies: " + dependencyStatus +".  QUITTING");
                    Application.Quit();
                }
            });
        } else {
            InitializeFirebaseComponents();
        }
    }

    private void InitializeFirebaseComponents() {
        var tasksList = new List<Task>();
        // WhenAll over an empty list completes at once, so the flag is set right away; tasks added
        // to tasksList would delay it.
        Task.WhenAll(tasksList).ContinueWith(task => {
          firebaseInitialized = true;
        });
    }

    public void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
    {
        Debug.Log("Received Registration Token: " + token.Token);
    }

    public void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
    {
        Debug.Log("Received a new message from: " + e.Message.From + " Notification: " + e.Message.Notification.Title);
    }
}
