/*
 * Asks a Java helper class, through Unity's Android bridge, whether the device is rooted, then
 * logs and returns the answer.
 */
using System;
using UnityEngine;
using Object = System.Object;

public class RootUtils
{
    public static bool IsRoot()
    {
        var rootUtils = new AndroidJavaObject("com.syrevex.utils.RootUtil");
        var isRoot = rootUtils.CallStatic<bool>("isDeviceRooted");
        Debug.Log("isRoot : " + isRoot);
        return isRoot;
    }
}
