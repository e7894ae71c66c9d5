// Stand-in for the Universal Render Pipeline's per-camera data (UnityEngine.Rendering.Universal): settings held, nothing rendered.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : Behaviour
    {
        public bool renderPostProcessing { get; set; } = true;
        public bool requiresDepthTexture { get; set; } = true;
        public bool requiresColorTexture { get; set; } = true;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's URP data, added on first use as Unity does.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            UniversalAdditionalCameraData data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
