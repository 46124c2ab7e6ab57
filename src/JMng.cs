/*
 * Exposes one shared JSONManager, created when the class first loads.
 */
using UnityEngine;

public class JMng
{
    public static JSONManager _JMng = new JSONManager();
}
