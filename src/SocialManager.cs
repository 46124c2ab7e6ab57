using System;
using System.Collections.Generic;
using UnityEngine;
using DBData;

/// <summary>
/// Keeps the player's social data between screens: the social info, the attack friends, the
/// revenges and the cash king, fetched through Social and UserDB.
/// The bool of GetAttackFriendList, GetRevengeList and GetCashKing is useCache: true answers the
/// kept value when there is one, false (the default) fetches again and keeps the answer. This is
/// the polarity the callers support: the calls that only look at the value (the friend check of an
/// attack, the roulette's cash king panel after PreloadCashKing) pass true; the call made right
/// after a cash king is robbed discards the answer, so it can only be meant as a reload, and it
/// omits the flag.
/// </summary>
public class SocialManager : MVCElement
{
    public static SocialManager instance;

    public CashKing currentCashKing;
    public bool isRevengeActive = false;

    private SocialInfo m_socialInfo;
    private List<AttackFriend> m_attackFriends;
    private List<Revenge> m_revenges;
    private CashKing m_dummyCashKing;

    void Awake()
    {
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Asked once and kept, so a guest keeps the same random name for the session.
    /// </summary>
    public void GetSocialInfo(DisposableAction<SocialInfo> socialInfoCB)
    {
        if (m_socialInfo != null)
        {
            socialInfoCB.Run(m_socialInfo);
            return;
        }

        Social.GetSocialInfo(socialInfo =>
        {
            m_socialInfo = socialInfo;
            socialInfoCB.Run(socialInfo);
        });
    }

    /// <summary>
    /// After a Facebook login: asks the social info again and saves it on the server.
    /// </summary>
    public void UpdateSocialInfo()
    {
        Social.GetSocialInfo(socialInfo =>
        {
            m_socialInfo = socialInfo;
            UserDB.UpdateSocialInfo(socialInfo);
        });
    }

    /// <summary>
    /// On logout everything kept belongs to the old player.
    /// </summary>
    public void ResetSocial()
    {
        m_socialInfo = null;
        m_attackFriends = null;
        m_revenges = null;
        m_dummyCashKing = null;
        currentCashKing = null;
        isRevengeActive = false;
    }

    /// <summary>
    /// Always fetched: the gift flags of the friends change on the server.
    /// </summary>
    public void GetFriends(DisposableAction<List<Friend>> friendsCB, DisposableAction<int> errorCB = null)
    {
        Social.GetFriends(friendsCB, errorCB);
    }

    public void GetAttackFriendList(Action<List<AttackFriend>> friendsCB, bool useCache = false)
    {
        if (useCache && m_attackFriends != null)
        {
            friendsCB(m_attackFriends);
            return;
        }

        Social.GetAttackFriendList(friends =>
        {
            m_attackFriends = friends;
            friendsCB(friends);
        });
    }

    public void GetRevengeList(Action<List<Revenge>> revengesCB, bool useCache = false)
    {
        if (useCache && m_revenges != null)
        {
            revengesCB(m_revenges);
            return;
        }

        Social.GetRevenges(revenges =>
        {
            m_revenges = revenges;
            revengesCB(revenges);
        });
    }

    /// <summary>
    /// The cash range asked for is a cash king tier, drawn with the weights that the game config
    /// gives for the player's island (CashKingTierChance).
    /// </summary>
    public void GetCashKing(Action<CashKing> cashKingCB, bool useCache = false)
    {
        if (useCache && currentCashKing != null)
        {
            cashKingCB(currentCashKing);
            return;
        }

        IslandsModel.CashKingTier tier = app.model.IslandsModel.CashKingTiers[app.controller.IslandController.GenerateRandomByChance()];
        UserDB.GetCashKing(tier.min, tier.max, cashKing =>
        {
            currentCashKing = cashKing;
            cashKingCB(cashKing);
        });
    }

    /// <summary>
    /// The cash king shown before the player can steal (tutorial): a bot with the cash of the
    /// tutorial's dummy islands (IslandUtils.GenerateDummyIslandsToSteal). Made once, so the panel
    /// does not change each time it asks.
    /// </summary>
    public CashKing GetDummyCashKing()
    {
        if (m_dummyCashKing == null)
        {
            m_dummyCashKing = new CashKing();
            m_dummyCashKing.SocialInfo = SocialInfo.FromBot();
            m_dummyCashKing.Cash = UnityEngine.Random.Range(300000, 400000);
        }
        return m_dummyCashKing;
    }

    /// <summary>
    /// The cash king that came with the player's record at login.
    /// </summary>
    public void PreloadCashKing(CashKing cashKing)
    {
        currentCashKing = cashKing;
    }

    /// <summary>
    /// Loads a chosen target's island (revenge or friend) into the attack island, the way
    /// IslandsController.GenerateIslandToAttack loads a found target, then calls islandCB.
    /// </summary>
    public void GetActiveIsland(string targetId, Action islandCB)
    {
        UserDB.GetAttackTarget(targetId, app.gameStatus, (userId, resources, activeIsland, socialInfo) =>
        {
            Island island = new Island();
            island.OwnerId = userId;
            island.IslandNumber = activeIsland.Id;
            island.Shields = (int)resources[UserResources.Shields];
            IslandUtils.CopyIsland(app.model.IslandsModel.AttackIsland.gameObject, island, island.IslandNumber, activeIsland.Buildings, activeIsland.Damaged, () =>
            {
                app.hudManager.popUpsHandler.attackTargetSocialHUD.StartSocialPanel(socialInfo);
                app.hudManager.popUpsHandler.attackTargetSocialHUD.userStars.text = resources[UserResources.Exp].ToString();
                islandCB();
            });
        });
    }

    public void UpdateInvites(int amountInvited, Action<InviteInfo, DateTime> inviteInfoCB)
    {
        UserDB.UpdateInvites(amountInvited, inviteInfoCB);
    }
}
