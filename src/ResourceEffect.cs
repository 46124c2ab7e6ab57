using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Earned-resource effect: shows the resource's icon and "+amount" at a world position, rises for
/// the given time and then goes away.
/// </summary>
public class ResourceEffect : MVCElement
{
    public Image m_icon;
    public TextMeshProUGUI m_amountText;

    /// <summary>
    /// keep false destroys the effect when it ends, as the callers' spawned copies need; true only
    /// hides it, so a copy placed in the scene (the store confirmation's) can show again.
    /// </summary>
    public void ShowEarnResourceIcon(DBData.UserResources resource, double amount, Vector3 worldPosition, float time, bool keep)
    {
        gameObject.SetActive(true);
        m_icon.sprite = app.inGameObjectReferences.GetResourceImageColor(resource).sprite;
        m_amountText.text = "+" + NumberFormatter.ToFormattedString(amount);
        transform.position = worldPosition;
        StartCoroutine(Rise(time, keep));
    }

    // Rises one world unit over the time, then hides or destroys the effect.
    IEnumerator Rise(float time, bool keep)
    {
        Vector3 start = transform.position;
        for (float t = 0; t < time; t += Time.deltaTime)
        {
            transform.position = start + Vector3.up * (t / time);
            yield return null;
        }

        if (keep)
            gameObject.SetActive(false);
        else
            Destroy(gameObject);
    }
}
