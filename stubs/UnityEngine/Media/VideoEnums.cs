// Engine stand-in: the video settings enums (VideoAspectRatio, VideoAudioOutputMode, VideoRenderMode, VideoSource).
namespace UnityEngine.Video
{
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoSource { VideoClip, Url }
}
