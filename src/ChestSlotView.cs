/*
 * Shows either a chest or an empty placeholder in one slot. SetupChest applies the chest's skin
 * and its key cost. It then chooses the "openable" or "idle_closed" loop depending on whether the
 * keys passed in cover that cost.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using TMPro;
using DG.Tweening;

public class ChestSlotView : MonoBehaviour
{
	[SerializeField] private GameObject m_chestSlot;
	[SerializeField] private GameObject m_emptySlot;
	[SerializeField] private SkeletonAnimation m_chestSpine;
	[SerializeField] public TextMeshProUGUI m_keysRequired;

	public Chest ChestType  { get; private set; }

	public void SetupChest(IChest chest, double keys)
	{
		MVCApplication app = MVCApplication.instance;
		m_chestSlot.SetActive(true);
		m_emptySlot.SetActive (false);
		// Keeps the chest type so that other code can read which chest this slot holds.
		ChestType = chest.chestType;

		GetChestUtils.SetChestSkin(chest, m_chestSpine);

		var keysRequired = app.model.TreasuresModel.GetKeysPerChest(chest);
		m_keysRequired.text = keysRequired.ToString();

		// For example, with 5 keys and a cost of 5, the chest shows as openable. The spine's first
		// child is used as a visual cue and is turned on only in that case.
		if (keys >= keysRequired) {
			m_chestSpine.AnimationState.SetAnimation(0, "openable", true);
			m_chestSpine.transform.GetChild(0).gameObject.SetActive(true);
		}else {
			m_chestSpine.AnimationState.SetAnimation(0, "idle_closed", true);
			m_chestSpine.transform.GetChild(0).gameObject.SetActive(false);
		}
	}

	public void EmptyChest()
	{
		m_chestSlot.SetActive(false);
		m_emptySlot.SetActive (true);
	}
}
