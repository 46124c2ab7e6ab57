/*
 * Drives a shared loading UI with three panels under one root: a full-screen loader with optional
 * text and progress bar, a lighter overlay, and a connection-failure message with a button. Show
 * methods turn on the root and their panel. Dismiss methods turn off their panel and call
 * CheckDisableRoot, which hides the root only when none of the three panels is still active. A
 * loading prefab is created on the first full-screen show and destroyed when the root goes hidden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LoadingOverlay : MonoBehaviour
{
    [SerializeField] GameObject m_root;
    [SerializeField] GameObject m_fullscreenLoading;
    [SerializeField] GameObject m_loadingOverlay;
    [SerializeField] GameObject m_connectionFail;
    [SerializeField] Slider m_loadingBar;
    [SerializeField] TextMeshProUGUI m_connectionFailText;
    [SerializeField] Button m_button;
    public DownloadPopup m_downloadPopup;
    public GameObject m_loadingPrefab;
    public Transform m_loadingParent;
    public Camera loadingCamera;
    public GameObject m_subLoadingText;
    public GameObject m_loadingText;

    Coroutine progressRoutine;

    GameObject m_loadingObject;

    public void ShowFullScreenLoading(bool showLoading)
    {
        // The prefab is created only if no instance exists, so repeated shows reuse one copy until
        // CheckDisableRoot destroys it.
        if (!m_loadingObject)
        {
            m_loadingObject = Instantiate(m_loadingPrefab, m_loadingParent, false);
        }

        m_loadingText.SetActive(showLoading);
        m_subLoadingText.Deactivate();
        m_root.Activate();
        m_fullscreenLoading.Activate();
    }

    public void DismissFullScreenLoading()
    {
        m_loadingText.Deactivate();
        m_loadingBar.gameObject.Deactivate();
        m_subLoadingText.gameObject.Deactivate();
        m_fullscreenLoading.Deactivate();
        CheckDisableRoot();
    }

    /// <summary>
    /// Expects a value from 0 to 100, which is mapped onto the slider; for example 45 gives a
    /// normalized value of 0.45.
    /// </summary>
    public void SetLoadingPercentage(int perc)
    {
        m_loadingBar.gameObject.Activate();
        if (progressRoutine != null)
            StopCoroutine(progressRoutine);

        m_loadingBar.normalizedValue = perc / 100f;
    }

    public void SetLoadingText(string txtLoading)
    {
        m_loadingText.Activate();
        m_loadingText.GetComponent<TextMeshProUGUI>().text = txtLoading;
    }

    IEnumerator ProgressbarRoutine(float perc)
    {
        while (m_loadingBar.normalizedValue != perc)
        {
            m_loadingBar.normalizedValue = Mathf.Lerp(m_loadingBar.normalizedValue, perc, Time.deltaTime);
            yield return null;
        }
    }

    public void ShowOverlay()
    {
        m_root.Activate();
        m_loadingOverlay.Activate();
    }

    public void DismissOverlay()
    {
        m_loadingOverlay.SetActive(false);
        CheckDisableRoot();
    }
    /// <summary>
    /// Replaces the overlay with the failure panel on top of the full-screen loader. The button
    /// only runs the callback, so the panels stay visible until the caller hides them.
    /// </summary>
    public void ShowConnectionFailDontClose(string text, System.Action onClose)
    {
        DismissOverlay();
        ShowFullScreenLoading(false);
        m_connectionFail.Activate();
        m_connectionFailText.text = text;
        m_button.onClick.RemoveAllListeners();
        m_button.onClick.AddListener(() =>
        {
            onClose();
        });
    }
    /// <summary>
    /// Same layout as the variant above, but pressing the button tears down the loader and failure
    /// panel before running the callback, then rechecks whether the root can be hidden.
    /// </summary>
    public void ShowConnectionFailedPopup(string text, System.Action onClose)
    {
        DismissOverlay();
        ShowFullScreenLoading(false);
        m_connectionFail.Activate();
        m_connectionFailText.text = text;
        m_button.onClick.RemoveAllListeners();
        m_button.onClick.AddListener(() =>
        {
            DismissFullScreenLoading();
            m_connectionFail.Deactivate();
            onClose();
            CheckDisableRoot();
        });
    }

    /// <summary>
    /// All three panels must be inactive before the root and the loading prefab instance are
    /// removed.
    /// </summary>
    private void CheckDisableRoot()
    {
        if (!m_fullscreenLoading.activeSelf && !m_loadingOverlay.activeSelf && !m_connectionFail.activeSelf)
        {
            m_root.Deactivate();

            if (m_loadingObject)
            {
                Destroy(m_loadingObject);
            }
        }
    }
}
