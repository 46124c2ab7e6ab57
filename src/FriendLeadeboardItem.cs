/*
 * Shows one leaderboard row with its rank, display name, star count and picture, and lights the
 * crown that matches the rank.
 */
using UnityEngine;
using TMPro;

public class FriendLeadeboardItem : MonoBehaviour
{
	[SerializeField]
	private GameObject[] m_crowns;

	[SerializeField]
	private UserPictureHUD m_picture;

	[SerializeField]
	private TextMeshProUGUI m_displayName;

	[SerializeField]
	private TextMeshProUGUI m_starText;

	[SerializeField]
	private TextMeshProUGUI m_rankNumber;

	public void FillData(int rank, int exp, DBData.SocialInfo socialInfo)
	{
		for (int i = 0; i < m_crowns.Length; i++)
		{
			// Crown i stands for rank i + 1. For example, rank 2 activates m_crowns[1] and hides
			// the rest, and a rank past the array length shows no crown.
			if (rank == i + 1)
			{
				m_crowns[i].Activate();
			}
			else
			{
				m_crowns[i].Deactivate();
			}
		}

		m_rankNumber.text = rank.ToString();
		m_displayName.text = socialInfo.DisplayName.EncodeGS();
		m_starText.text = exp.ToString();

		m_picture.GetUserPicture(socialInfo);
	}
}
