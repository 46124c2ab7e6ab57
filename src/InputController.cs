/*
 * Holds a public key-binding map; its input notification handler is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputController : MVCElement
{
    public Dictionary<string, string> keyBindings;

    public void OnInputNotification(string validKey)
    {

    }
}
