/*
 * Fills one news row from an INews item: the sender picture, a relative time text, and a message
 * with an icon chosen by the kind of news. AttackNews gives either a defence message or an attack
 * message naming the building. StealNews gives a message with the stolen cash amount.
 */
using DBData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewsHUDHandler : MonoBehaviour
{
    [SerializeField] private Sprite m_attackSprite;
    [SerializeField] private Sprite m_defenseSprite;
    [SerializeField] private Sprite m_stealSprite;

    [SerializeField] private UserPictureHUD m_userPicutre;
    [SerializeField] private TextMeshProUGUI m_msg;
    [SerializeField] private TextMeshProUGUI m_timeMsg;
    [SerializeField] private Image m_imageIcon;

    public void FillData(INews news)
    {
        m_userPicutre.GetUserPicture(news.SenderSocialInfo);

        // Whole hours are shown once at least one full hour has passed, and minutes before that.
        // For example, 90 minutes ago shows "1 H ago" and 45 minutes ago shows "45 min ago".
        if ((int)(System.DateTime.UtcNow - news.Date).TotalHours > 0)
            m_timeMsg.text = (int)(System.DateTime.UtcNow - news.Date).TotalHours + " H ago";
        else
            m_timeMsg.text = (int)(System.DateTime.UtcNow - news.Date).TotalMinutes + " min ago";

        // News of any other type leaves the message and icon from whatever the row showed before.
        // This matters because NewsfeedList reuses rows.
        if (news is AttackNews)
        {
            var attackNews = news as AttackNews;

            if (attackNews.Defense)
            {
                m_msg.text = string.Format(Localization.Instance.GetText("news_gotDefense"), ExtensionScriptData.EncodeGS(attackNews.SenderSocialInfo.DisplayName));
                m_imageIcon.sprite = m_defenseSprite;
            }
            else
            {
                // The localization key comes from the lowercased BuildingType name, so a member
                // named Xyz looks up "buildings_xyz".
                string buildingname = Localization.Instance.GetText("buildings_" + ((BuildingType)attackNews.BuildingId).ToString().ToLower());

                m_msg.text = string.Format(Localization.Instance.GetText("news_gotAttacked"), ExtensionScriptData.EncodeGS(attackNews.SenderSocialInfo.DisplayName), buildingname);
                m_imageIcon.sprite = m_attackSprite;
            }
        }
        else if (news is StealNews)
        {
            var stealNews = news as StealNews;

            // Stolen cash is floored before formatting, so 99.7 shows as 99.
            m_msg.text = string.Format(Localization.Instance.GetText("news_gotStolen"), ExtensionScriptData.EncodeGS(stealNews.SenderSocialInfo.DisplayName), NumberFormatter.ToFormattedString(Mathf.FloorToInt((float)stealNews.Cash), false));
            m_imageIcon.sprite = m_stealSprite;
        }
    }
}
