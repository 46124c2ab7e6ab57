/*
 * Polls keyboard input each frame through a delegate picked by platform when the component is
 * enabled. The WebGL player gets WindowsInput, the macOS editor gets MacInput, and other platforms
 * attach nothing. Typed text is forwarded only while isKeyBoardEnabled is true, which
 * EnableKeyboard and DisableKeyboard toggle.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class KeyboardView : MVCElement 
{
    #region "MEMBERS"
    public List<string> keyList;
    public bool isKeyBoardEnabled = true;
    #endregion

    #region "DELEGATE"
    private delegate void OsInput();
    OsInput osInput;
    #endregion

    void OnEnable() 
    {

        if (Application.platform == RuntimePlatform.OSXEditor)
        {
            osInput += MacInput;
        }
        else if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            osInput += WindowsInput;
        }
    }

    void OnDisable() 
    {
        if (Application.platform == RuntimePlatform.OSXEditor)
            osInput -= MacInput;
    }

    void Update()
    {
        // On platforms with no handler attached the delegate stays null, and this check keeps
        // Update from throwing.
        if (osInput != null)
            osInput.Invoke();
    }

    /// <summary>
    /// Check input keys on Windows.
    /// </summary>
    void WindowsInput() 
    {
        if (Input.anyKey) 
        {
            if (isKeyBoardEnabled) 
            {
                // inputString holds only the characters typed this frame. Frames where only
                // non-character keys are held give nothing to forward.
                string _inputKeys = Input.inputString;
                if (!String.IsNullOrEmpty(_inputKeys))
                {
                    SendInputMessage(_inputKeys);
                }
            }
        }
    }

    /// <summary>
    /// Check input keys on Mac.
    /// </summary>
    void MacInput()
    {
        if (isKeyBoardEnabled)
        {

        }
    }

    #region "COMPLEMENTARY EVENTS"


    void SendInputMessage(string validKey)
    {
    }

    #endregion

    public void EnableKeyboard()
    {
        isKeyBoardEnabled = true;
    }

    public void DisableKeyboard()
    {
        isKeyBoardEnabled = false;
    }
}
