/*
 * A clickable chest icon in a chest popup. FillSlot records the chest type and slot index that
 * other code reads back. A click hands this slot to the chest popup's Swap method.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestSpriteSlotView : MVCElement
{
	[SerializeField] private Image m_chestimage;
	[SerializeField] private Button m_button;

	private Chest m_chestType;
	public Chest ChestType{get{ return m_chestType;}}

	private int m_slotIndex;
	public int SlotIndex { get{ return m_slotIndex;} }

	private System.Action<ChestSpriteSlotView> m_clickAction;

	public void FillSlot(Chest chestType, int slotIndex)
	{
		m_chestType = chestType;

		m_chestimage.sprite = GetChestUtils.GetChestSprite(m_chestType);
		m_slotIndex = slotIndex;
		m_chestimage.gameObject.SetActive(true);
	}

	/// <summary>
	/// Shows the Empty chest sprite and disables the button. The chest type and slot index from the
	/// last FillSlot call are left unchanged.
	/// </summary>
	public void EmptySlot()
	{
		m_chestimage.sprite = GetChestUtils.GetChestSprite (Chest.Empty);
		EnableButton (false);
	}

	public void EnableButton(bool state)
	{
		m_button.interactable = state;
	}

	public void OnClick()
	{
		app.hudManager.popUpsHandler.chestPopUp.Swap(this);
	}
}
