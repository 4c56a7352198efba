// Stand-in for the engine's ad service (UnityEngine.Advertisements): an ad is always ready; Show only
// records and logs the placement. No ad is fetched or shown.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        /// <summary>Every placement shown, in order.</summary>
        public static readonly List<string> Shown = new List<string>();
        public static bool IsReady(string placementId) => true;
        public static void Show(string placementId) { Shown.Add(placementId); Debug.Log("Advertisement: " + placementId); }
    }
}
