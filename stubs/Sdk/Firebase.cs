// Stand-in for the Firebase SDK for Unity (App, Analytics, Messaging; not available here); prints what it is sent.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public enum LogLevel { Debug }

    public class AppOptions { }

    public class FirebaseApp
    {
        FirebaseApp() { }

        public static string DefaultName => "__FIRAPP_DEFAULT";

        public static LogLevel LogLevel { get; set; }

        public static FirebaseApp Create(AppOptions options, string name)
        {
            Debug.Log("[Firebase] app created");
            return new FirebaseApp();
        }

        /// <summary>
        /// Answers Available at once, whereas the real SDK checks the device's dependencies.
        /// </summary>
        public static DependencyStatus CheckDependencies()
        {
            return DependencyStatus.Available;
        }

        /// <summary>
        /// Completes at once with Available, while the real call may first try to fix missing
        /// dependencies.
        /// </summary>
        public static Task<DependencyStatus> FixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static readonly string EventAppOpen = "app_open";

        public static void LogEvent(string name)
        {
            Debug.Log("[Firebase] event " + name);
        }
    }
}

namespace Firebase.Messaging
{
    // No messages arrive here; subscribing is only reported.
    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { Debug.Log("[FirebaseMessaging] subscribed TokenReceived"); }
            remove { }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived
        {
            add { Debug.Log("[FirebaseMessaging] subscribed MessageReceived"); }
            remove { }
        }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
    }

    public class FirebaseMessage
    {
        public string From { get; }
        public FirebaseNotification Notification { get; }
    }

    public class FirebaseNotification
    {
        public string Title { get; }
    }
}
