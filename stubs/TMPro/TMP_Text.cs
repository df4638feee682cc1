// Stand-in for TextMeshPro's text components (TMPro TMP_Text, TextMeshProUGUI, TMP_TextInfo), written for this project; not TextMeshPro's code. The text info is computed from the text with rich-text tags left out; nothing is drawn.
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags { Colors32 = 16 }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_MeshInfo[] meshInfo;

        public TMP_MeshInfo[] CopyMeshInfoVertexData() => meshInfo.Select(m => new TMP_MeshInfo { vertices = (Vector3[])m.vertices.Clone(), colors32 = (Color32[])m.colors32.Clone() }).ToArray();
    }

    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();
        private bool m_changed = true;

        public virtual string text { get => m_text; set { m_text = value; m_changed = true; } }
        public override Color color { get => base.color; set { base.color = value; m_changed = true; } }
        public TMP_TextInfo textInfo { get { if (m_changed) ForceMeshUpdate(); return m_textInfo; } }

        public void ForceMeshUpdate()
        {
            m_changed = false;
            string shown = Regex.Replace(m_text ?? "", "<[^<>]*>", "");
            int n = shown.Length;
            var info = m_textInfo;
            info.characterCount = n;
            // Only '\n' starts a new line here; TextMeshPro also counts lines made by word
            // wrapping.
            info.lineCount = n == 0 ? 0 : shown.Count(c => c == '\n') + 1;
            info.characterInfo = new TMP_CharacterInfo[System.Math.Max(n, 1)];
            for (int i = 0; i < n; i++)
                info.characterInfo[i] = new TMP_CharacterInfo { isVisible = !char.IsWhiteSpace(shown[i]), vertexIndex = i * 4 };
            // Every vertex stays at the origin, where TextMeshPro holds each glyph's corner
            // positions.
            var vertices = new Vector3[n * 4];
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = vertices, colors32 = Enumerable.Repeat((Color32)color, n * 4).ToArray(), mesh = new Mesh { vertices = (Vector3[])vertices.Clone() } } };
        }

        /// <summary>
        /// This and UpdateGeometry do nothing, so edited vertices or colors reach no mesh, unlike
        /// TextMeshPro, which uploads them.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
        public void UpdateGeometry(Mesh mesh, int index) { }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
