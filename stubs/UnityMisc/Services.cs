// Stand-in for Unity Analytics and Unity's Social API (Unity services, not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Analytics events only print to the console, and the social user never authenticates, so
    /// every callback gets false.
    /// </summary>
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine("[UnityAnalytics] " + customEventName + " {"
                + string.Join(", ", eventData.Select(p => FormattableString.Invariant($"{p.Key}={p.Value}"))) + "}");
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
}

namespace UnityEngine
{
    public static class Social
    {
        class LocalUser : ILocalUser
        {
            public bool authenticated => false;

            public void Authenticate(Action<bool> callback)
            {
                callback(false);
            }
        }

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback(false);
        }
    }
}
