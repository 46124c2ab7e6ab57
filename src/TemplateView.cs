/*
 * An empty view element whose MVCUpdate method does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TemplateView : MVCElement
{
    public void MVCUpdate()
    {

    }
}
