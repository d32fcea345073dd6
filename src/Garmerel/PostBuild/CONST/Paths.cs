/*
 * Path strings for post-build processing; only ThirdParty is prefixed with Application.dataPath.
 */
using UnityEngine;

namespace Garmerel.PostBuild.CONST
{
    public static class Paths
    {
        public static readonly string Root = "/GarmeRel/UnityPostBuildPlayer";
        public static readonly string DataRoot = "/GarmeRel/UnityPostBuildPlayer_Data";
        /// <summary>
        /// Static fields initialize in textual order, so DataRoot must stay above this line or it
        /// would concatenate as null.
        /// </summary>
        public static readonly string ThirdParty = Application.dataPath + DataRoot + "/ThirdParty";
        public static readonly string Settings = DataRoot + "/Settings";
        public static readonly string Py = Root + "/Editor/PF_PostBuild.py";
    }
}
