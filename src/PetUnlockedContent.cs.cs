/*
 * Shows a newly unlocked pet. The title is localized from pet_ plus the pet type. Two sprites,
 * PetCard_<type> and its _Locked variant, are requested from the "cardimages" bundle, and the
 * callback routes each one by name.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class PetUnlockedContent : FeatureUnlockedPopupContent {

	public Image m_lockedImage;
	public Image m_image;

	public void Setup(PetType pet) {
		string sprite = "PetCard_" + pet;
        m_title.text = Localization.Instance.GetText("pet_" + pet);
		AssetsManager.instance.GetSprites("cardimages", new[]{ sprite, sprite + "_Locked" }, list => {
			for (int i = 0; i < list.Count; i++) {
				// Any sprite whose name contains "Locked" goes to the locked image; the other goes
				// to the main image.
				if (list[i].name.Contains("Locked")) {
					m_lockedImage.sprite = list[i];
				}
				else {
					m_image.sprite = list[i];
				}
			}
		});
	}
}
