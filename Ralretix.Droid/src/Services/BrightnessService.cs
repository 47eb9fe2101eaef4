using Ralretix.Services;

namespace Ralretix.Droid.Services
{
    /// <summary>
    /// The activity window's brightness, 0 to 1 (-1: the user's setting). The window only applies
    /// its attributes when they are assigned back.
    /// </summary>
    public class BrightnessService : IBrightnessService
    {
        public float GetBrightness() => MainActivity.Instance.Window.Attributes.ScreenBrightness;

        public void SetBrightness(float brightness)
        {
            var attributes = MainActivity.Instance.Window.Attributes;
            attributes.ScreenBrightness = brightness;
            MainActivity.Instance.Window.Attributes = attributes;
        }
    }
}
