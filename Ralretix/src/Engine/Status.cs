/*
 * Process-wide login flags held in static properties; they return to defaults whenever the app
 * restarts.
 */
namespace Ralretix.Engine
{
    public static class Status
    {
        /// <summary>
        /// 1 e-mail, 2 Facebook, 3 Google.
        /// </summary>
        public static int LogInType { get; set; }
        public static bool JustLogIn { get; set; }
        public static bool IsConnected { get; set; }
    }
}
