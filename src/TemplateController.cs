/*
 * A skeleton in-game-play listener: it carries a priority value, a model reference and a list of
 * other listeners. MVCStart does nothing, and every notification action, whether listed or not,
 * falls through without effect.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class TemplateController : InGamePlayNotifiable
{
    public int controllerPriorityOrder;
    public InGamePlayModel inGamePlayModel;
    public System.Collections.Generic.List<InGamePlayNotifiable> inGameplayControllers = new System.Collections.Generic.List<InGamePlayNotifiable>();

    public override void MVCStart()
    {
    }

    public override void OnInGamePlayNotification(string action, UnityEngine.Object target, params object[] data)
    {
        switch (action)
        {
            case "start.one":
                break;

            case "start.two":
                break;

            case "end.one":
                break;

            case "end.two":
                break;

            default:
                break;

        }
    }

}
