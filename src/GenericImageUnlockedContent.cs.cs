/*
 * Fills a simple unlock popup from an enum value. The localization keys are unlocked_title_ and
 * unlocked_desc_ followed by the enum name, and the sprite is taken from the inspector list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class GenericImageUnlockedContent : FeatureUnlockedPopupContent {

	[Serializable]
	public struct ImageType {
		public type type;
		public Sprite sprite;
	}

	public enum type {
		workers,
		spin2,
		missions
	}

	public List<ImageType> m_imageList;
	public Image m_image;

	public void Setup(type popupType) {
        m_title.text = Localization.Instance.GetText("unlocked_title_" + popupType);
		m_text.text = Localization.Instance.GetText("unlocked_desc_" + popupType);
		// When no entry matches, Find returns a default struct, which leaves the image with a null
		// sprite.
		m_image.sprite = m_imageList.Find(it => it.type == popupType).sprite;
	}
}
