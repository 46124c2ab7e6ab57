/*
 * Fills one news-feed entry with its localized title, short date, localized description and
 * downloaded image. When the description or the image is missing, that element is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FeedHUDHandler : MonoBehaviour
{
	public TextMeshProUGUI txTitle;
	public TextMeshProUGUI txDate;
	public TextMeshProUGUI txDescription;
	public Image imgDescription;

	FeedNews m_feedItem;

	public void SetupData(FeedNews feedItem)
	{
		// An entry whose title matches the current one counts as already shown, and nothing is
		// refreshed even if its other fields differ.
		if (m_feedItem != null && m_feedItem.Title == feedItem.Title)
		{
			return;
		}

		m_feedItem = feedItem;

		txTitle.text = Localization.Instance.GetText(m_feedItem.Title);

		txDate.text = m_feedItem.Date.ToShortDateString();

		if (m_feedItem.Description != string.Empty)
		{
			txDescription.text = Localization.Instance.GetText(m_feedItem.Description);
		}
		else
		{
			txDescription.gameObject.Deactivate();
		}

		if (!string.IsNullOrEmpty(m_feedItem.Image))
		{
			AssetsManager.instance.AssignDownloadImage(imgDescription, m_feedItem.Image.Replace("\"", string.Empty).EncodeGS());
			imgDescription.color = Color.white;
		}
		else
		{
			imgDescription.gameObject.Deactivate();
		}
	}
}
