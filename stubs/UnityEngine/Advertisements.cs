// Stand-in for the engine's ad service (UnityEngine.Advertisements): an ad is ready (unless a test
// says none is, NotReadyForTest), and showing one "plays" for a few seconds, then reports Finished
// through the caller's callback in a later frame, as the service does. No ad is shown.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get { return true; } }
        public static bool isShowing { get; private set; }
        /// <summary>For tests only: no ad is ready, as when offline.</summary>
        internal static bool NotReadyForTest;
        public static bool IsReady() { return !NotReadyForTest; }
        public static bool IsReady(string placementId) { return !NotReadyForTest; }
        public const float Length = 2f;

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad stand-in: showing '" + placementId + "'");
            isShowing = true;
            Engine.After(Length, () =>
            {
                isShowing = false;
                options?.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
