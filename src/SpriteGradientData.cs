using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gradient materials for an image, one per index; RouletteView applies index 1 once a world's
/// wheel art is loaded.
/// </summary>
public class SpriteGradientData : MonoBehaviour
{
    public Image m_image;
    public List<Material> m_materials;

    public void SetMaterialData(int index)
    {
        m_image.material = m_materials[index];
    }
}
