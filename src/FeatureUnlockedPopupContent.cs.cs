/*
 * Base for queued unlock popup contents, holding the shared title and text labels.
 */
using UnityEngine;
using TMPro;

public abstract class FeatureUnlockedPopupContent : MVCElement {
	public TextMeshProUGUI m_title;
	public TextMeshProUGUI m_text;
}
