using System;

namespace Ralretix.Engine
{
    public static class Constants
    {
        /// <summary>
        /// The ticket seller's API; the RALRETIX_API_URL setting points it elsewhere.
        /// </summary>
        public static string ApiUrl => (Environment.GetEnvironmentVariable("RALRETIX_API_URL") ?? "http://127.0.0.1:5080").TrimEnd('/') + "/";

        /// <summary>
        /// Plain static fields, not const or readonly, so any code may reassign them at run time.
        /// </summary>
        public static string iOSClientId = "YOUR-GOOGLE-IOS-CLIENT-ID.apps.googleusercontent.com";
        public static string iOSRedirectUrl = "com.googleusercontent.apps.YOUR-GOOGLE-IOS-CLIENT-ID:/oauth2redirect";
        public static string Scope = "openid email profile";
        public static string AuthorizeUrl = "https://accounts.google.com/o/oauth2/auth";
        public static string AccessTokenUrl = "https://www.googleapis.com/oauth2/v4/token";
        public static string UserInfoUrl = "https://www.googleapis.com/oauth2/v2/userinfo";
    }
}
