// Engine stand-in: Camera (settings kept, nothing drawn; ScreenPointToRay and matrices with real perspective maths).
namespace UnityEngine {
 public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

 public class Camera : Behaviour {
  float? fixedAspect;

  /// <summary>The first enabled camera tagged "MainCamera", in creation order.</summary>
  public static Camera main {
   get {
    foreach (var c in FindAll<Camera>()) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
    return null;
   }
  }
  public float fieldOfView { get; set; } = 60f;
  public float nearClipPlane { get; set; } = .3f;
  public float farClipPlane { get; set; } = 1000f;
  public float depth { get; set; }
  public int cullingMask { get; set; } = -1;
  public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
  public Color backgroundColor { get; set; } = new Color(.192f, .302f, .475f, .02f);
  public RenderTexture targetTexture { get; set; }
  public bool allowHDR { get; set; } = true;
  /// <summary>Normalized viewport (0..1 of the target).</summary>
  public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
  /// <summary>The viewport in pixels of the screen (or of targetTexture), y from the bottom.</summary>
  public Rect pixelRect {
   get {
    var r = rect; float w = TargetWidth, h = TargetHeight;
    float x0 = Mathf.Clamp01(r.xMin), y0 = Mathf.Clamp01(r.yMin), x1 = Mathf.Clamp01(r.xMax), y1 = Mathf.Clamp01(r.yMax);
    return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
   }
  }
  float TargetWidth => targetTexture ? targetTexture.width : Screen.width;
  float TargetHeight => targetTexture ? targetTexture.height : Screen.height;
  /// <summary>Viewport width over height unless set.</summary>
  public float aspect {
   get { if (fixedAspect.HasValue) return fixedAspect.Value; var p = pixelRect; return p.height > 0 ? p.width / p.height : 1f; }
   set => fixedAspect = value;
  }
  /// <summary>World to camera space; camera space is right-handed, the camera looking down -z.</summary>
  public Matrix4x4 worldToCameraMatrix =>
   Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
  /// <summary>OpenGL-style perspective projection.</summary>
  public Matrix4x4 projectionMatrix => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);

  /// <summary>Ray from the near plane through a screen pixel (y from the bottom), along the camera's forward view.</summary>
  public Ray ScreenPointToRay(Vector3 position) {
   var p = pixelRect; float tan = Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
   float nx = p.width > 0 ? (position.x - p.x) / p.width * 2f - 1f : 0f, ny = p.height > 0 ? (position.y - p.y) / p.height * 2f - 1f : 0f;
   var local = new Vector3(nx * tan * aspect, ny * tan, 1f);
   var rotation = transform.rotation;
   return new Ray(transform.position + rotation * (local * nearClipPlane), rotation * local);
  }
 }
}
