using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DBData;

/// <summary>
/// The game's texts in the chosen language. The language list comes from LocalizationDB.GetJson
/// and the texts of the current language from LocalizationDB.GetLocalization; a key with no text
/// shows as the key itself. The chosen language id is kept in PlayerPrefs.
/// </summary>
public class Localization : MonoBehaviour
{
    public static Localization Instance;

    /// <summary>
    /// Keys that code reads by name; each value is its own key.
    /// </summary>
    public class Keys
    {
        public string message_attack_hitDefense = "message_attack_hitDefense";
        public string message_attack_hitDamage = "message_attack_hitDamage";
    }

    public Keys keys = new Keys();

    public event Action OnLanguageSwitchEvent;

    private const string LANGUAGE_KEY = "Localization_Language";

    private List<Language> m_languages = new List<Language>();
    private Language m_currentLanguage = new Language();
    private Dictionary<string, string> m_texts = new Dictionary<string, string>();

    void Awake()
    {
        if (!Instance)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public Language GetCurrentLanguage
    {
        get { return m_currentLanguage; }
    }

    public List<Language> GetAvailableLanguages
    {
        get { return m_languages.FindAll(l => l.IsAvailable); }
    }

    /// <summary>
    /// Loads the language list, picks the stored language (the device language the first time,
    /// else the first available one) and loads its texts. Needs the player id, so it runs after
    /// authentication.
    /// </summary>
    public void LoadLanguages(Action loadedCB, Action<string> errorCB = null)
    {
        LocalizationDB.GetJson(languages =>
        {
            m_languages = languages;
            int id = PlayerPrefs.GetInt(LANGUAGE_KEY, (int)Application.systemLanguage);
            m_currentLanguage = m_languages.Find(l => l._id == id) ?? m_languages.Find(l => l.IsAvailable) ?? new Language();
            StartCoroutine(LoadTexts(loadedCB));
        }, errorCB);
    }

    public void SwitchLanguage(int id)
    {
        m_currentLanguage = m_languages.Find(l => l._id == id);
        PlayerPrefs.SetInt(LANGUAGE_KEY, id);
        StartCoroutine(LoadTexts(() =>
        {
            if (OnLanguageSwitchEvent != null)
            {
                OnLanguageSwitchEvent();
            }
        }));
    }

    public string GetText(string key)
    {
        string text;
        if (m_texts.TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    /// <summary>
    /// Starts from the texts that came with the language list; the downloaded document (read as a
    /// Language record, its Texts map) overrides them key by key.
    /// </summary>
    IEnumerator LoadTexts(Action loadedCB)
    {
        Dictionary<string, string> texts = new Dictionary<string, string>(m_currentLanguage.Texts);

        yield return StartCoroutine(LocalizationDB.GetLocalization(m_currentLanguage._id, GamesparksPlugin.Instance.UserID, json =>
        {
            foreach (KeyValuePair<string, string> text in Language.FromJson(json).Texts)
            {
                texts[text.Key] = text.Value;
            }
        }));

        m_texts = texts;
        loadedCB();
    }
}
