/*
 * Shows and updates a power-up button on the HUD for two resource types, with animator states for
 * show, use and hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class PowerUpHud : MonoBehaviour
{
    [SerializeField] Animator m_powerUpAnimator;

    [SerializeField] Button m_powerShot;
    [SerializeField] Button m_easySteal;

    /// <summary>
    /// Set by Dismiss and cleared by Show, so the hide animation plays only once per show.
    /// </summary>
    bool dismissed = false;

    public void Show(DBData.UserResources resource, bool enabled, double amount)
    {
        dismissed = false;

        gameObject.Activate();
        // Both buttons are hidden first so that only the one matching the resource is visible
        // afterward.
        m_powerShot.gameObject.Deactivate();
        m_easySteal.gameObject.Deactivate();

        Button button = null;
        if(resource == DBData.UserResources.CPowerShot)
        {
            button = m_powerShot;
        }
        if (resource == DBData.UserResources.CEasySteal)
        {
            button = m_easySteal;
        }

        // Any other resource leaves button null, and in that case the animator and buttons stay as
        // they are.
        if(button)
        {
            m_powerUpAnimator.SetBool("canUse", enabled);
            m_powerUpAnimator.Play("show");
            button.gameObject.Activate();
            // The amount is written as the button label, and the button can be pressed only when
            // enabled is true.
            button.SetButtonText(amount.ToString());
            button.interactable = enabled;
        }
    }

    /// <summary>
    /// Updates the already shown button and plays the use animation, without changing which buttons
    /// are visible.
    /// </summary>
    public void Use(DBData.UserResources resource, bool enabled, double amount)
    {
        Button button = null;
        if (resource == DBData.UserResources.CPowerShot)
        {
            button = m_powerShot;
        }
        if (resource == DBData.UserResources.CEasySteal)
        {
            button = m_easySteal;
        }

        if (button)
        {
            m_powerUpAnimator.SetBool("canUse", enabled);
            m_powerUpAnimator.Play("use");
            button.SetButtonText(amount.ToString());
            button.interactable = enabled;
        }
    }

    public void DeactivateButton(DBData.UserResources resource)
    {
        Button button = null;
        if (resource == DBData.UserResources.CPowerShot)
        {
            button = m_powerShot;
        }
        if (resource == DBData.UserResources.CEasySteal)
        {
            button = m_easySteal;
        }

        button.interactable = false;
    }

    public void Dismiss()
    {
        // Repeat calls are ignored until the next Show, which stops the hide animation from
        // restarting.
        if (dismissed)
            return;

        dismissed = true;
        m_powerUpAnimator.Play("hide");
    }
}
