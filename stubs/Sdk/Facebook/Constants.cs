// Stand-in for the Facebook SDK for Unity's HttpMethod, AppEventName and AppEventParameterName.
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET
    }

    /// <summary>
    /// Standard app event names.
    /// </summary>
    public static class AppEventName
    {
        public const string AchievedLevel = "fb_mobile_level_achieved";
        public const string CompletedRegistration = "fb_mobile_complete_registration";
        public const string CompletedTutorial = "fb_mobile_tutorial_completion";
    }

    /// <summary>
    /// Standard app event parameter names.
    /// </summary>
    public static class AppEventParameterName
    {
        public const string ContentID = "fb_content_id";
        public const string Level = "fb_level";
        public const string RegistrationMethod = "fb_registration_method";
        public const string Success = "fb_success";
    }
}
