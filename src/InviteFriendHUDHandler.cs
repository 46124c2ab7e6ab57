/*
 * Binds one pooled invite row's toggle to its entry in the invite list data. FillWithData rebinds
 * the row to a friend. OnToggle writes the choice back to the matching entry, unticks the popup's
 * check box when a friend is deselected, and refreshes the preview bar.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class InviteFriendHUDHandler : MonoBehaviour
{
	public string Id;
	public TextMeshProUGUI m_text;
	public Toggle m_toggle;

	public bool IsSelected;

	public void FillWithData(FacebookPlugin.UserInfo userInfo, bool isSelected)
	{
		// Listeners are removed before isOn is set, so the change made in code does not call
		// OnToggle.
		m_toggle.onValueChanged.RemoveAllListeners();

		IsSelected = isSelected;
		m_toggle.isOn = IsSelected;

		m_text.text = NameFormatter.SupressLastName(userInfo.displayName);
		Id = userInfo.facebookId;

		m_toggle.onValueChanged.AddListener(OnToggle);
	}

	public void OnToggle(bool value)
	{
		var popup = MVCApplication.instance.hudManager.popUpsHandler.socialPopup;

		IsSelected = m_toggle.isOn;

		// Rows are pooled, so selection lives in the data list, found by facebook id, rather than
		// in the row.
		popup.m_inviteFriendList.GetInviteListData.Find((data) => data.userInfo.facebookId.Equals(Id)).IsSelected = IsSelected;

		if (!IsSelected)
		{
			// The first persistent listener is switched off while the box is unticked, so that
			// listener does not run; it is then restored.
			popup.m_checkBox.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
			popup.m_checkBox.isOn = false;
			popup.m_checkBox.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
		}

		popup.m_inviteFriendList.UpdatePreviewBar();
	}
}
