/*
 * Reads and sets screen brightness; Android's implementation uses the activity window.
 */
namespace Ralretix.Services
{
    public interface IBrightnessService
    {
        float GetBrightness();
        void SetBrightness(float brightness);
    }
}
