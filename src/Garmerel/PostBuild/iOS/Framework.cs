/*
 * Lists framework and library identifiers. CORE_DATA through GL_KIT take implicit values 0 to 31,
 * and the last three are pinned at 100 to 102.
 */
namespace Garmerel.PostBuild.iOS
{
    public enum Framework
    {
        CORE_DATA,
        LIBSQLITE3,
        LIBZ,
        LIBCPP,
        LIBXML22,
        TWITTER,
        ADSUPPORT,
        AUDIO_TOOLBOX,
        AV_FOUNDATION,
        CORE_FOUNDATION,
        CFNETWORK,
        CORE_GRAPHICS,
        CORE_IMAGE,
        CORE_MEDIA,
        CORE_LOCATION,
        CORE_MOTION,
        CORE_TELEPHONE,
        JAVA_SCRIPT_CORE,
        EVENT_KIT,
        EVENT_KIT_UI,
        MEDIA_PLAYER,
        MESSAGE_UI,
        QUARTZ_CORE,
        MOBILE_CORE_SERVICES,
        SECURITY,
        STORE_KIT,
        SOCIAL,
        SYSTEM_CONFIGURATION,
        UI_KIT,
        WEB_KIT,
        CORE_BLUETOOTH,
        GL_KIT,
        /// <summary>
        /// Adding more than 68 implicit members after GL_KIT would reach 100 and collide with these
        /// explicit values.
        /// </summary>
        PF_PLUGINS = 100,
        APPODEAL_PLUGINS = 101,
        UNITY_ADS = 102
    }
}
