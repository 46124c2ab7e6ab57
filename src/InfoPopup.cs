/// <summary>
/// Popup with no action of its own: executing it only invokes the optional callback, and FromJson
/// fills just the base IPopup fields.
/// </summary>
public class InfoPopup: IPopup
{
    #region implemented abstract members of IPopup

    public override void ExecuteEvent(System.Action executedCB = null)
    {
        if (executedCB != null)
            executedCB ();
    }

    #endregion
}

#region Extension

public static class InfoPopupExtension
{
    public static InfoPopup FromJson(this InfoPopup me, string json)
    {
        
        me.FromJsonObj<InfoPopup>(me, json);

        return me;
    }

}

#endregion
