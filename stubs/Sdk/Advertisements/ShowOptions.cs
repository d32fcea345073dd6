// Stand-in for Unity Ads' UnityEngine.Advertisements.ShowOptions and ShowResult (ads are not rebuilt).
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    /// <summary>
    /// Options of one Show; the callback gets the outcome.
    /// </summary>
    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }
}
