using UnityEngine;

namespace Garrito.Universe
{
    /// <summary>
    /// Turns the touch stick into walking, and into a steady sprint when the stick is pulled to
    /// its edge and held there (the stick HUD's «Тяни дальше — бег»).
    /// </summary>
    public sealed class TouchLocomotion
    {
        /// <summary>Deflection that counts as the edge; the stick is clamped to 1 just past its ring.</summary>
        const float Edge = .95f;
        /// <summary>Easing off below this ends the sprint; the gap keeps a wobbling thumb from toggling it.</summary>
        const float Release = .8f;
        /// <summary>Seconds the stick has to stay at the edge before the sprint starts.</summary>
        const float Hold = .25f;
        float atEdge;

        public Vector2 Movement { get; private set; }
        public bool Sprinting { get; private set; }

        /// <summary>Called once a frame with the stick and whether its finger is still down.</summary>
        public void Sample(Vector2 stick, bool held)
        {
            if (!held) { Reset(); return; }
            float pull = stick.magnitude;
            if (Sprinting) { if (pull < Release) { Sprinting = false; atEdge = 0; } }
            else if (pull >= Edge) { atEdge += Time.deltaTime; Sprinting = atEdge >= Hold; }
            else atEdge = 0;
            // While sprinting the direction is kept at full deflection, so small thumb drift does
            // not slow the run.
            Movement = Sprinting ? stick.normalized : stick;
        }

        public void Reset()
        {
            Movement = Vector2.zero; Sprinting = false; atEdge = 0;
        }
    }
}
