// Stands in for the two Android start-up calls 002's MainActivity makes into Sharpnado:
// SharpnadoInitializer.Initialize(loggerEnable: false, measureShadowPerformance: false) and setting
// AndroidMaterialFrameRenderer.ThrowStopExceptionOnDraw / BlurProcessDelayMilliseconds. There is no
// Android renderer here, so they only take the settings.
namespace Sharpnado.Presentation.Forms.Droid
{
    public static class SharpnadoInitializer
    {
        public static void Initialize(bool loggerEnable, bool measureShadowPerformance)
        {
        }
    }
}

namespace Sharpnado.MaterialFrame.Droid
{
    public static class AndroidMaterialFrameRenderer
    {
        public static bool ThrowStopExceptionOnDraw { get; set; }
        public static int BlurProcessDelayMilliseconds { get; set; }
    }
}
