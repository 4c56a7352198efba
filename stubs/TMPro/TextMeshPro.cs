// Stand-in for the TextMesh Pro plug-in's 3D text: it keeps its text and colour.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}
