// Engine stand-in: Behaviour — a component that can be enabled; gets engine messages (see Messages.cs).
namespace UnityEngine {
 public class Behaviour : Component {
  bool m_Enabled = true;
  internal bool awoken, enableState, started, startQueued;
  internal int order, seq;
  internal System.Action[] calls;

  public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; Lifecycle.Refresh(this); } }
  public bool isActiveAndEnabled => !destroyed && m_Enabled && m_GameObject != null && m_GameObject.Live;

  internal override void ResetForClone(GameObject owner) { base.ResetForClone(owner); awoken = enableState = started = startQueued = false; calls = null; }
 }
}
