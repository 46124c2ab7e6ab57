/*
 * Keeps a publicly mutable list of IPopup entries that starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class ContextualPopupModel : MVCElement
{
	public List<IPopup> PopupList = new List<IPopup>(); 
}
