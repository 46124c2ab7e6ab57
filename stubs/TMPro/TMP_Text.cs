// Stand-in for TextMesh Pro (TMPro TMP_Text, TextMeshProUGUI, TMP_InputField): text state holders, nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected Material m_fontMaterial;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public virtual Material fontMaterial
        {
            get { return m_fontMaterial; }
            set { m_fontMaterial = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField] protected string m_Text = "";

        /// <summary>
        /// Only stores the string; TextMesh Pro's TMP_InputField setter also fires its
        /// onValueChanged event when the text changes.
        /// </summary>
        public string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }
    }
}
