/*
 * Maps integer ids to frameworks and libraries for an iOS build. Keys 0 to 31 are system
 * frameworks and libraries, written as relative paths with no leading slash. Keys 100 to 102 are
 * bundled frameworks under Paths.ThirdParty, so those paths are absolute and depend on
 * Application.dataPath.
 */
using System.Collections.Generic;
using Garmerel.PostBuild.CONST;
using UnityEngine;

namespace Garmerel.PostBuild.iOS
{
    public static class Framework_Finder
    {
        /// <summary>
        /// Joined with a file name, e.g. key 0 becomes
        /// System/Library/Frameworks/CoreData.framework.
        /// </summary>
        private const string SYSTEM_FRAMEWORK_PREFIX = "System/Library/Frameworks/";
        private const string USR_LIB_PREFIX = "usr/lib/";
        
        /// <summary>
        /// Filled once in the static initializer, where a duplicate key would throw and make the
        /// type unusable. New entries therefore need unused ids; system entries can grow into 32 to
        /// 99 without reaching the bundled ids.
        /// </summary>
        public static readonly Dictionary<int, string> idPath = new Dictionary<int, string>
        {
            { 0, $"{SYSTEM_FRAMEWORK_PREFIX}CoreData.framework" },
            { 1, $"{USR_LIB_PREFIX}libsqlite3.dylib" },
            { 2, $"{USR_LIB_PREFIX}libz.dylib" },
            { 3, $"{USR_LIB_PREFIX}libc++.tbd" },
            { 4, $"{USR_LIB_PREFIX}libxml2.2.tbd" },
            { 5, $"{SYSTEM_FRAMEWORK_PREFIX}Twitter.framework" },
            { 6, $"{SYSTEM_FRAMEWORK_PREFIX}AdSupport.framework" },
            { 7, $"{SYSTEM_FRAMEWORK_PREFIX}AudioToolbox.framework" },
            { 8, $"{SYSTEM_FRAMEWORK_PREFIX}AVFoundation.framework" },
            { 9, $"{SYSTEM_FRAMEWORK_PREFIX}CoreFoundation.framework" },
            { 10, $"{SYSTEM_FRAMEWORK_PREFIX}CFNetwork.framework" },
            { 11, $"{SYSTEM_FRAMEWORK_PREFIX}CoreGraphics.framework" },
            { 12, $"{SYSTEM_FRAMEWORK_PREFIX}CoreImage.framework" },
            { 13, $"{SYSTEM_FRAMEWORK_PREFIX}CoreMedia.framework" },
            { 14, $"{SYSTEM_FRAMEWORK_PREFIX}CoreLocation.framework" },
            { 15, $"{SYSTEM_FRAMEWORK_PREFIX}CoreMotion.framework" },
            { 16, $"{SYSTEM_FRAMEWORK_PREFIX}CoreTelephony.framework" },
            { 17, $"{SYSTEM_FRAMEWORK_PREFIX}JavaScriptCore.framework" },
            { 18, $"{SYSTEM_FRAMEWORK_PREFIX}EventKit.framework" },
            { 19, $"{SYSTEM_FRAMEWORK_PREFIX}EventKitUI.framework" },
            { 20, $"{SYSTEM_FRAMEWORK_PREFIX}MediaPlayer.framework" },
            { 21, $"{SYSTEM_FRAMEWORK_PREFIX}MessageUI.framework" },
            { 22, $"{SYSTEM_FRAMEWORK_PREFIX}QuartzCore.framework" },
            { 23, $"{SYSTEM_FRAMEWORK_PREFIX}MobileCoreServices.framework" },
            { 24, $"{SYSTEM_FRAMEWORK_PREFIX}Security.framework" },
            { 25, $"{SYSTEM_FRAMEWORK_PREFIX}StoreKit.framework" },
            { 26, $"{SYSTEM_FRAMEWORK_PREFIX}Social.framework" },
            { 27, $"{SYSTEM_FRAMEWORK_PREFIX}SystemConfiguration.framework" },
            { 28, $"{SYSTEM_FRAMEWORK_PREFIX}UIKit.framework" },
            { 29, $"{SYSTEM_FRAMEWORK_PREFIX}WebKit.framework" },
            { 30, $"{SYSTEM_FRAMEWORK_PREFIX}CoreBluetooth.framework" },
            { 31, $"{SYSTEM_FRAMEWORK_PREFIX}GLKit.framework" },
            
            { 100, $"{Paths.ThirdParty}/Frameworks/PF_Plugins.framework" },
            { 101, $"{Paths.ThirdParty}/Frameworks/Appodeal.framework" },
            { 102, $"{Paths.ThirdParty}/Frameworks/UnityAds.framework" },
        };
    }
}
