/*
 * Opens and closes a tooltip. Opening shows a mask, the shared tooltip background overlay and the
 * contextual objects. It fills each contextual text from the localization key at the same index,
 * and makes both an overlay tap and the back button call Close.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TooltipContainer : MVCElement
{
    [SerializeField]
    List<GameObject> m_contextualObjects;

    [SerializeField]
    GameObject m_tooltipMask;

    [SerializeField]
    List<TextMeshProUGUI> m_contextualTexts;

    [SerializeField]
    List<string> m_contextualLocalization;

    public void OpenTooltip()
    {
        m_tooltipMask.Activate();
        app.hudManager.bgOverlayTooltip.Activate();
        app.hudManager.bgOverlayTooltip.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(Close);
        app.hudManager.interactionManager.AddBackButtonPriority(Close);
        
        for (int i = 0; i < m_contextualObjects.Count; i++)
        {
            m_contextualObjects[i].Activate();
        }

        for (int i = 0; i < m_contextualTexts.Count; i++)
        {
            m_contextualTexts[i].gameObject.Activate();
            // m_contextualLocalization needs at least as many keys as m_contextualTexts, matched
            // by index.
            m_contextualTexts[i].text = Localization.Instance.GetText(m_contextualLocalization[i]);
        }
    }

    /// <summary>
    /// Contextual texts stay active on close; the back-button priority added on open goes with it.
    /// </summary>
    public void Close()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(Close);
        m_tooltipMask.Deactivate();
        app.hudManager.bgOverlayTooltip.Deactivate();

        // Only the objects shown on open are hidden here, together with the mask and overlay
        // above.
        for (int i = 0; i < m_contextualObjects.Count; i++)
        {
            m_contextualObjects[i].Deactivate();
        }
    }
}
