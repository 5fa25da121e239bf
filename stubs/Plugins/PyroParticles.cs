// Stand-in for DigitalRuby.PyroParticles, the particle effects package. MessageArea, MessageWindow
// and MessageWindowButton import its namespace but use none of its types, so it holds one plain
// effect component that plays nothing.
using UnityEngine;

namespace DigitalRuby.PyroParticles {
    public class PyroParticleEffect : MonoBehaviour { }
}
