/*
 * Popup with two tabs, news and feed, filled from NewsDB into pooled row objects. NewsPreload
 * fetches news and then feed into cached lists. TrytoGetNews opens from that cache only when
 * CanOpen finds something to show, and otherwise calls its callback at once. Open fetches fresh
 * data. Coroutines fill rows by reusing pool entries by index, creating new ones only when the
 * pool is too short. A PlayerPrefs timestamp of the last feed view decides whether the feed tab is
 * opened first.
 */
using DBData;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NewsfeedList : MVCElement
{
    [SerializeField] private GameObject m_root;
    [SerializeField] private GameObject m_listItemPrefab;
    [SerializeField] private GameObject m_feedItemPrefab;
    [SerializeField] private GameObject m_loading;
    [SerializeField] private ScrollRect m_newsScroll;
    [SerializeField] private ScrollRect m_feedScroll;
    [SerializeField] private NewsInviteItem m_inviteCard;
    [SerializeField] private GameObject m_spinsCard;
    [SerializeField] private Button m_feedToggleButton;
    [SerializeField] private Button m_newsToggleButton;

    /// <summary>
    /// newsClosed is set by TrytoGetNews and cleared by Open. Close runs it instead of re-enabling
    /// gestures.
    /// </summary>
    private System.Action newsClosed;

    /// <summary>
    /// This flag is true while a feed fill started by Open is running. While it is set,
    /// ShowFeedList shows the loading object instead of the feed.
    /// </summary>
    private bool m_feedListLoading;
    /// <summary>
    /// The pools keep every row ever created. m_newsList and m_feedList hold only the rows in the
    /// current fill and are emptied by ClearList.
    /// </summary>
    private List<GameObject> m_newsPool = new List<GameObject>();
    private List<GameObject> m_feedPool = new List<GameObject>();
    private List<GameObject> m_newsList = new List<GameObject>();
    private List<FeedHUDHandler> m_feedList = new List<FeedHUDHandler>();
    private List<FeedNews> m_loadedFeed = new List<FeedNews>();
    private List<INews> m_loadedNews = new List<INews>();
    private List<SocialInfo> m_facebookInvites = new List<SocialInfo>();

    /// <summary>
    /// Any SwitchPanels call clears this flag and nothing sets it again. As a result, the automatic
    /// jump to the feed tab can happen at most once, and only if no tab switch came first.
    /// </summary>
    private bool isFirstLoad = true;

    public void OnEnable()
    {
        // The back button handler is registered only while this object is enabled and is removed
        // in OnDisable.
        app.hudManager.interactionManager.AddBackButtonPriority(BackButton);
        SoundManager.instance.TransitionAudioSnapshots("Generic Overlay", SoundManager.instance.shortSnapshotTransitionTime, false, null);
        SoundManager.instance.PlaySoundEffect("Play_PopUpOpen");
    }

    public void OnDisable()
    {
        app.hudManager.interactionManager.RemoveBackButtonPriority(BackButton);
        SoundManager.instance.TransitionBackSnapshot(SoundManager.instance.shortSnapshotTransitionTime);
        SoundManager.instance.PlaySoundEffect("Play_PopUpClose");
    }

    public void BackButton()
    {
        if (m_root.activeInHierarchy)
        {
            Close();
        }
    }

    /// <summary>
    /// Setups the facebook invites.
    /// In case you need some facebook invite
    /// when the menu opens, use this function with
    /// the list of invites to populate
    /// </summary>
    /// <param name="facebookIds">Facebook identifiers.</param>
    public void SetupFacebookInvites(List<SocialInfo> facebookIds)
    {
        // The list reference is stored rather than copied, so Close's Clear also empties the
        // caller's list.
        m_facebookInvites = facebookIds;
    }

    public void NewsPreload(Action preloadCB)
    {
        // The feed request starts only after news has arrived, and preloadCB runs after both have
        // arrived.
        NewsDB.GetNews((news) =>
        {
            Debug.Log("TrytoGetNews news");
            m_loadedNews = news;

            NewsDB.GetFeed((newsFeed) =>
            {
                Debug.Log("TrytoGetNews newsfeed");
                m_loadedFeed = newsFeed;

                if (preloadCB != null)
                    preloadCB();

            });
        });
    }

    public bool CanOpen()
    {
        // CheckLastInteraction is passed false here, so the check does not move the stored
        // timestamp. Every condition is ignored while the pet quests popup is still in its
        // first-time state.
        if (!CheckLastInteraction(m_loadedFeed, false) || m_facebookInvites.Count > 0 || m_loadedNews.Count > 0 || app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.FriendGifts])
        {
            if (!app.hudManager.popUpsHandler.petQuestsPopup.isFirstTime)
                return true;
        }

        return false;
    }

    public void TrytoGetNews(Action newsClosed)
    {
        if (CanOpen())
        {
            this.newsClosed = newsClosed;
            OpenWithoutLoad();

            StartInstantiate(m_loadedNews);
            StartCoroutine(InstantiateFeedList(m_loadedFeed));
        }
        else
        {
            // When nothing can open, the callback runs immediately, so it must not be null.
            newsClosed();
        }
    }

    public void Open()
    {
        // The callback is cleared so that Close re-enables gestures. Both requests run in
        // parallel, and each list fills when its own reply arrives.
        newsClosed = null;
        SwitchPanels(true);
        OpenWithoutLoad();

        NewsDB.GetNews((news) =>
        {
            StartCoroutine(InstantiateList(news));
        });

        NewsDB.GetFeed((newsFeed) =>
        {
            m_feedListLoading = true;
            StartCoroutine(InstantiateFeedList(newsFeed));
        });
    }

    private void ShowFeedList(bool show)
    {
        if (!show)
        {
            m_feedScroll.gameObject.SetActive(false);
            return;
        }

        // While the feed is loading, only the loading object is shown. The later OpenFeed or
        // OpenNews call from InstantiateFeedList runs this again.
        if (m_feedListLoading)
        {
            m_loading.SetActive(true);
        }
        else
        {
            m_feedScroll.gameObject.SetActive(true);
        }
    }

    public void OpenNews()
    {
        SwitchPanels(true);
    }

    public void OpenFeed()
    {
        SwitchPanels(false);
    }

    public void SwitchPanels(bool isNews)
    {
        SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
        m_newsScroll.gameObject.SetActive(isNews);
        ShowFeedList(!isNews);
        ToggleTabs(isNews);

        isFirstLoad = false;
    }
    private void ToggleTabs(bool isNews)
    {
        // The tab that matches the visible list gets the Pressed trigger, and the other tab gets
        // Normal.
        m_feedToggleButton.GetComponent<Animator>().SetTrigger(isNews ? "Normal" : "Pressed");
        m_newsToggleButton.GetComponent<Animator>().SetTrigger(isNews ? "Pressed" : "Normal");
    }

    private void OpenWithoutLoad()
    {
        FlowManager.SetScreen(FlowManager.screen.Newsfeed);

        m_inviteCard.Setup(m_facebookInvites);
        if(app.model.InGameplayModel.canNotify[(int)EGameplayNotifications.FriendGifts])
        {
            m_spinsCard.SetActive(true);
        }
        else
        {
            m_spinsCard.SetActive(false);

        }

        app.hudManager.screenNavigationHandler.ResetLateralMenus(false);

        app.hudManager.interactionManager.DisableGestures();
        // Old rows are hidden before the root appears, and the loading object stays on until a
        // fill coroutine finishes.
        ClearList();

        m_root.SetActive(true);
        m_loading.SetActive(true);
    }

    public void StartInstantiate(List<INews> news)
    {
        StartCoroutine(InstantiateList(news));
    }

    public void Close()
    {
        // The invite list, rows and root are reset before the callback runs, so the callback sees
        // the popup already closed.
        FlowManager.BackPreviousScreen();

        m_facebookInvites.Clear();
        m_root.SetActive(false);
        ClearList();

        if (newsClosed != null)
        {
            newsClosed();
        }
        else
        {
            app.hudManager.interactionManager.EnableGestures();
        }
    }

    public void ClearList()
    {
        // Both the news and the feed pool items are hidden here until they are reused.
        foreach (GameObject go in m_newsPool)
        {
            go.SetActive(false);
        }
        foreach (GameObject go in m_feedPool)
        {
            go.SetActive(false);
        }
        m_newsList.Clear();
        m_feedList.Clear();
    }

    /// <summary>
    /// Returns true only when a stored timestamp exists and no feed item is later than it. For
    /// example, with a stored time of 10:00 and items at 09:00 and 11:00, it returns false. An
    /// empty feed with a stored key returns true, and a missing key returns false. Both writing and
    /// parsing the timestamp use the current culture's date format.
    /// </summary>
    private bool CheckLastInteraction(List<FeedNews> feedNews, bool setNewTimestamp)
    {
        bool pastOrSame = true;
        if (PlayerPrefs.HasKey("NewsLastInteraction"))
        {
            for (int i = 0; i < feedNews.Count; ++i)
            {
                if (Convert.ToDateTime(PlayerPrefs.GetString("NewsLastInteraction", "0")) < feedNews[i].Date)
                {
                    pastOrSame = false;
                }
            }
        }
        else
        {
            pastOrSame = false;
        }

        if (setNewTimestamp)
        {
            // The new time is written after the comparison, so the result still describes the
            // previous visit.
            PlayerPrefs.SetString("NewsLastInteraction", DateTime.UtcNow.ToString());
        }

        return pastOrSame;
    }

    private IEnumerator InstantiateList(List<INews> news)
    {
        int count = 0;

        // Sorting happens in place and newest first, which reorders the caller's list, including
        // m_loadedNews.
        news.Sort((a, b) => b.Date.CompareTo(a.Date));
        for (int i = 0; i < news.Count; ++i)
        {
            GameObject _listItem;

            if (i >= m_newsPool.Count)
            {
                // New rows are parented to the scroll content with worldPositionStays false, and
                // their scale and position are then reset.
                _listItem = Instantiate(m_listItemPrefab, m_newsScroll.content.transform, false);
                _listItem.GetComponent<RectTransform>().ResetScale();
                _listItem.GetComponent<RectTransform>().ResetPosition();
                m_newsPool.Add(_listItem);
            }
            else
            {
                _listItem = m_newsPool[i];
            }

            m_newsList.Add(_listItem);
            _listItem.GetComponent<NewsHUDHandler>().FillData(news[i]);
            _listItem.SetActive(false);

            count++;
            // The coroutine yields one frame after every 20 rows, at counts 20, 40 and so on.
            if (count % 20 == 0)
            {
                yield return null;
            }
        }

        // Each list fill turns the loading object off when it ends, whichever fill finishes first.
        m_loading.SetActive(false);
        foreach (GameObject go in m_newsList)
        {
            go.gameObject.SetActive(true);
        }
    }

    private IEnumerator InstantiateFeedList(List<FeedNews> feedNews)
    {
        int count = 0;
        feedNews.Sort((a, b) => b.Date.CompareTo(a.Date));
        for (int i = 0; i < feedNews.Count; ++i)
        {
            GameObject _listItem;

            if (i >= m_feedPool.Count)
            {
                _listItem = Instantiate(m_feedItemPrefab, m_feedScroll.content.transform, false);
                _listItem.GetComponent<RectTransform>().ResetScale();
                _listItem.GetComponent<RectTransform>().ResetPosition();
                m_feedPool.Add(_listItem);
            }
            else
            {
                _listItem = m_feedPool[i];
            }

            m_feedList.Add(_listItem.GetComponent<FeedHUDHandler>());

            _listItem.GetComponent<FeedHUDHandler>().SetupData(feedNews[i]);

            if (count % 20 == 0)
            {
                yield return null;
            }
        }

        m_feedListLoading = false;
        m_loading.SetActive(false);
        // The feed tab opens only when there were unseen items and isFirstLoad is still set. The
        // timestamp is updated as part of this check, so a later CanOpen treats these items as
        // seen.
        if (!CheckLastInteraction(feedNews, true) && isFirstLoad)
        {
            OpenFeed();
        }
        else
        {
            OpenNews();
        }
        foreach (FeedHUDHandler p in m_feedList)
        {
            p.gameObject.SetActive(true);
        }
    }
}
