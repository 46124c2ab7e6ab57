/*
 * Fills a news entry about friends who joined. An empty list hides the item. Otherwise it shows
 * one picture per friend, up to the number of picture slots, a localized sentence naming the
 * friends, and a reward of 20 per friend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DBData;
using TMPro;

public class NewsInviteItem : MonoBehaviour
{  
    [SerializeField]
    UserPictureHUD[] m_pictures;

    [SerializeField]
    TextMeshProUGUI m_inviteText;

    [SerializeField]
    TextMeshProUGUI m_amountSpinsText;

    public void Setup (List<SocialInfo> facebookIds)
    {
        if (facebookIds.Count <= 0)
        {
            this.gameObject.SetActive (false);
            return;
        }
        this.gameObject.SetActive (true);
        for (int i = 0; i < m_pictures.Length; i++)
        {
            // Slots beyond the friend count are hidden, and friends beyond the slot count get no
            // picture.
            if (i < facebookIds.Count)
            {
                m_pictures[i].gameObject.SetActive (true);
                m_pictures[i].GetUserPicture (facebookIds[i]);
            }
            else
            {
                m_pictures[i].gameObject.SetActive (false);
            }
        }

        if (facebookIds.Count == 1)
        {
            m_inviteText.text = string.Format (Localization.Instance.GetText ("news_1FriendJoined"), facebookIds[0].DisplayName);
        }
        else if (facebookIds.Count == 2)
        {
            m_inviteText.text = string.Format (Localization.Instance.GetText ("news_2FriendsJoined"), facebookIds[0].DisplayName, facebookIds[1].DisplayName);
        }
        else
        {
            string names = string.Empty;
            // At most the first two names go into the sentence, and the total friend count is
            // passed to the format string as a separate argument.
            int count = Mathf.Min(2, facebookIds.Count);
            for (int i = 0; i < count; i++)
            {
                names += facebookIds[i].DisplayName + ",";
            }
            m_inviteText.text = string.Format (Localization.Instance.GetText ("news_ManyFriendsJoined"), names, facebookIds.Count);
        }
        
        // For example, 3 friends give the text "+60".
        m_amountSpinsText.text = "+" + (facebookIds.Count * 20);
    }
}
