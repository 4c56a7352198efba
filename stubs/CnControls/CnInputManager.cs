// Stand-in for the CnControls plug-in's input manager: an axis reads the value that the host (the
// on-screen joystick) set for it, 0 otherwise.
using System.Collections.Generic;

namespace CnControls
{
    public static class CnInputManager
    {
        static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float v) ? v : 0f;
        /// <summary>Host-facing: the joystick's value for the axis.</summary>
        public static void SetAxis(string axisName, float value) => _axes[axisName] = value;
        /// <summary>Host-facing: every axis back to 0.</summary>
        public static void Reset() => _axes.Clear();
    }
}
