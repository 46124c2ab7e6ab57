/*
 * Holds the next cash king and updates the cash, name and picture at once on the first call or
 * when the id is unchanged. A different id only marks a pending change, which ChangeCashKing plays
 * as an animation before applying the new data after a 1 delay. For example, A then B leaves A on
 * screen until ChangeCashKing runs.
 */
using UnityEngine;
using DBData;
using TMPro;

public class CashKingSocialHUD : SocialHUDHandler
{
    [SerializeField]
    private Animator m_animator;

    private CashKing m_nextCashKing;
    private bool m_hasChanged = false;

    public void SetupNextCashKing(CashKing cashKing)
    {
        if (m_nextCashKing == null)
            m_hasChanged = false;
        else
            m_hasChanged = cashKing.Id != m_nextCashKing.Id;

        m_nextCashKing = cashKing;

        if (!m_hasChanged)
            ChangeInfoToNextCashKing();
    }

    public void ChangeCashKing()
    {
        if (m_hasChanged)
        {
            SoundManager.instance.PlaySoundEffect("Play_ChangeCashKingHide");
            m_animator.SetTrigger("changeCashKing");
            m_hasChanged = false;
            this.ExecuteDelayed(ChangeInfoToNextCashKing, 1f);
        }
    }
    
    private void ChangeInfoToNextCashKing()
    {
        userCash.text = NumberFormatter.ToFormattedString(m_nextCashKing.Cash, false);
        // The display name goes through EncodeGS, then NameFormatter.SupressLastName, then
        // upper-casing.
        userName.text = NameFormatter.SupressLastName(ExtensionScriptData.EncodeGS(m_nextCashKing.SocialInfo.DisplayName)).ToUpper();
        userPicture.GetUserPicture(m_nextCashKing.SocialInfo);
    }
}
