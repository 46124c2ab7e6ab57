/*
 * Builds and drives a horizontal snap scroll of island pages for idle mode. The first StartScroll
 * loads sprites from the "idleislands" bundle and creates one image page per island except the
 * player's current one. It greys out the pages beyond the current island, appends the coming-soon
 * page and moves islandPivot to the current island's index. Later calls skip the build and only
 * re-centre. InitiateScroll jumps to the current page, resets pivots, copies the player's island
 * into currentIsland and scales it up. MoveNext and MovePrevious page the scroll, grow the page
 * reached and shrink the one left, and block further moves for 0.7 s through scrollMoving.
 */
using UnityEngine.UI.Extensions;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;

public class IdleScrollManager : MVCElement {

	public HorizontalScrollSnap horizontalScroll;
	public GameObject idleScrollItemPrefab;

	//view elements
	public Island currentIsland;
	public Transform islandPivot;
	public Transform comingSoonIsland;

	//model elements
	public int currentUnlockedIslandNumber;

    [HideInInspector]
	public List<UnityEngine.UI.Image> scrollItems;

	/// <summary>
	/// Set once the pages exist. DestroyScroll clears it so that the next StartScroll rebuilds the
	/// pages.
	/// </summary>
	bool isPopulated = false;
	/// <summary>
	/// True while a page move is in progress; it makes both move methods return false.
	/// </summary>
	bool scrollMoving = false;
	/// <summary>
	/// Scales for image pages. The current island's Spine page uses the smaller pair below.
	/// </summary>
	float scaleUpValue = 2.75f;
	float scaleDownValue = .75f;

	float scaleUpValueSpine = .6f;
	float scaleDownValueSpine = .25f;
	public Material disabledMaterial;

	/// <summary>
	/// Gathered from the scroll container after population. The code indexes it by page number.
	/// </summary>
	IdleIsland[] idleIslands;

	void OnDisable() {
		// Leaves whichever page was showing at the idle image size.
		idleIslands[GetCurrentSliderPage()].transform.localScale = Vector3.one * scaleDownValue;
	}
		
	public void StartScroll() {
		currentUnlockedIslandNumber = app.model.IslandsModel.PlayerIsland.IslandNumber;

		if (!isPopulated) {
			CreateScroll();
		} else {
			InitiateScroll();
		}

		scrollMoving = false;
	}

    void CreateScroll() {
        StartCoroutine(PopulateScroll(delegate {
			InitiateScroll();
		}));
    }

	IEnumerator PopulateScroll(Action populateCB) {
		yield return StartCoroutine(AssetsManager.instance.GetAllSpritesFromBundle("idleislands", delegate (Sprite[] idleList) {
            List<Sprite> islandSprites = new List<Sprite>(idleList);
			// The page count comes from the server JSON field "TotalIslands", not from the number
			// of sprites in the bundle.
			int islandNo = app.serverJsonManager.GetIntField("TotalIslands");
            scrollItems = new List<Image>();

			for (int i = 0; i < islandNo; i++) {
				// The current island's index is skipped because islandPivot fills that slot.
				if (i != currentUnlockedIslandNumber) {
					GameObject idleIslandGo = Instantiate(idleScrollItemPrefab);
					Image idleImage = idleIslandGo.GetComponent<Image>();
					// Expects sprites named island<i>CompleteIdle. If none matches, the image gets
					// a null sprite.
					idleImage.sprite = islandSprites.Find(x => x.name == "island" + i + "CompleteIdle");
					idleImage.transform.SetParent(horizontalScroll._screensContainer);
					ResetItemTransform(idleImage.transform);
					scrollItems.Add(idleImage);
					// Islands beyond the player's current one are shown locked.
					if (i > currentUnlockedIslandNumber) {
                        SetIslandLocked(idleImage);
					}
				}            
			}
            Image comingSoonImage = comingSoonIsland.GetComponent<Image>();
			scrollItems.Add(comingSoonImage);
			// Example: with TotalIslands 5 and current island 2, images are made for 0, 1, 3 and
			// 4. The pivot then goes to index 2 and coming soon to index 5.
			comingSoonIsland.SetSiblingIndex(islandNo);
			islandPivot.SetSiblingIndex(currentUnlockedIslandNumber);
			horizontalScroll.StartingScreen = currentUnlockedIslandNumber;
			idleIslands = horizontalScroll._screensContainer.GetComponentsInChildren<IdleIsland>();
			isPopulated = true;
			// The callback runs 0.2 s later rather than straight away.
			this.ExecuteDelayed(populateCB, 0.2f);
		}));
	}

	void InitiateScroll() {
		GoToCurrentIsland();
		horizontalScroll.StartingScreen = currentUnlockedIslandNumber;
		SetAnchors();
		IslandUtils.CopyIsland(currentIsland.gameObject, app.model.IslandsModel.PlayerIsland, app.model.IslandsModel.PlayerIsland.IslandNumber, app.model.IslandsModel.PlayerIsland.gameObject, delegate {
			ScaleSpineUp(islandPivot.gameObject);
		});
	}

	/// <summary>
	/// The page comes from CurrentPage, and otherItem is its neighbour on the opposite side of the
	/// move: +1 when moving left, -1 when moving right. The current island's page uses the Spine
	/// scales and the other pages use the image scales. Example: with current island 2, a move to
	/// page 3 grows page 3 with ScaleItemUp and shrinks page 2 with ScaleSpineDown.
	/// </summary>
	public void ManageScrollItemsSize(bool isLeft) {
		int length = idleIslands.Length;
		int page = horizontalScroll.CurrentPage;
			
		int otherItem = page;
		if (isLeft) {
			otherItem = otherItem + 1;
		} else {
			otherItem = otherItem - 1;
		}			
		if (page == currentUnlockedIslandNumber) {
			ScaleSpineUp(idleIslands[page].gameObject);
			ScaleItemDown(idleIslands[otherItem].gameObject);
		} else {
			ScaleItemUp(idleIslands[page].gameObject);
			if (otherItem == currentUnlockedIslandNumber) {
				ScaleSpineDown(idleIslands[otherItem].gameObject);
			} else {
				ScaleItemDown(idleIslands[otherItem].gameObject);
			}
		}
	}

	public bool MoveNext() {
		if (!scrollMoving && GetCurrentSliderPage() <= scrollItems.Count -1) {
			app.hudManager.screenNavigationHandler.workersHUDHandler.idleWorkersHandler.amountHUD.Deactivate();
			// FinishedMovment clears this 0.7 s later, which rate-limits paging.
			scrollMoving = true;
			horizontalScroll.NextScreen();
			ManageScrollItemsSize(false);
            SoundManager.instance.PlaySoundEffect("Play_TransitionIslands_toRight");
			this.ExecuteDelayed(FinishedMovment, 0.7f);
			return true;
		} 
		return false;
	}

	public bool MovePrevious() {
		if (!scrollMoving && GetCurrentSliderPage() > 0) {
			app.hudManager.screenNavigationHandler.workersHUDHandler.idleWorkersHandler.amountHUD.Deactivate();
			scrollMoving = true;
			horizontalScroll.PreviousScreen();
			ManageScrollItemsSize(true);
			this.ExecuteDelayed(FinishedMovment, 0.7f);
			return true;
		}
		return false;
	}

	void FinishedMovment() {
		scrollMoving = false;
	}

	public void DestroyScroll() {
		for (int i = 0; i < scrollItems.Count; i++) {
			// The coming-soon page is matched by the name "ComingSoonIsland" and kept; every other
			// page image is destroyed.
			if (scrollItems[i].name != "ComingSoonIsland") {
				Destroy(scrollItems[i].gameObject);
			}
		}
		scrollItems.Clear();
		isPopulated = false;
	}

	public void SetAnchors() {
		int length = idleIslands.Length;
		for (int i = 0; i < length; i++) {
			idleIslands[i].idleIslandRect.pivot = new Vector2(0.5f, 0.5f);
		}
	}

	/// <summary>
	/// Shrinking also lifts the page 15 units, and growing lowers it 15, so a matching shrink and
	/// grow cancel out vertically.
	/// </summary>
	void ScaleItemDown(GameObject go) {		
		iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one*scaleDownValue, "time", 0.5f, "easeType", iTween.EaseType.easeOutSine));
		iTween.MoveBy(go, Vector3.up*15f, 0.5f);

	}

	void ScaleItemUp(GameObject go) {
		iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one*scaleUpValue, "time", 0.5f, "easeType", iTween.EaseType.easeInSine));
		iTween.MoveBy(go, Vector3.up*-15f, 0.5f);
	}

	void ScaleSpineDown(GameObject go) {		
		iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one*1f * scaleDownValueSpine, "time", 0.5f, "easeType", iTween.EaseType.easeOutSine));
		iTween.MoveBy(go, Vector3.up*15f, 0.5f);
	}

	void ScaleSpineUp(GameObject go) {
        iTween.ScaleTo(go, iTween.Hash("scale", Vector3.one * 1f * scaleUpValueSpine, "time", 0.5f, "easeType", iTween.EaseType.easeInSine));
		iTween.MoveBy(go, Vector3.up*-15f, 0.5f);
	}

	RectTransform GetCurrentScrollItemRect() {
		int screen = GetCurrentSliderPage();
		return horizontalScroll._screensContainer.GetChild(screen).GetComponent<RectTransform>();
	}

    public void SetIslandLocked(UnityEngine.UI.Image islandImage) {
        islandImage.material = disabledMaterial;
        islandImage.color = UnityEngine.Color.gray;
        // Also flags the page's IdleIsland component, not only its look.
        islandImage.GetComponent<IdleIsland>().isLocked = true;
    }

    /// <summary>
    /// Restores the normal material and colour on whichever page is current when it runs.
    /// </summary>
    void SetImageUnlocked() {
        UnityEngine.UI.Image currentIslandImage = GetCurrentScrollItemRect().GetComponent<UnityEngine.UI.Image>();
        currentIslandImage.material = null;
        currentIslandImage.color = UnityEngine.Color.white;
		SoundManager.instance.PlaySoundEffect("Play_RevealNextIsland");
	}

	void ResetItemTransform(Transform item) {
		item.localPosition = Vector3.zero;
		item.localScale = Vector3.one * scaleDownValue;
	}

	public int GetCurrentSliderPage() {
		return horizontalScroll.CurrentPage;
	}

	void GoToCurrentIsland() {
		// Writes the page field and re-lays out the scroll, so it jumps to the current island
		// without stepping through NextScreen.
		horizontalScroll._currentPage = currentUnlockedIslandNumber;
		horizontalScroll.UpdateLayout();
	}

	public void ActivateNextIsland() {
        MoveNext();
		// Delayed 1 s so that the unlock look is applied after the scroll has moved.
		this.ExecuteDelayed(SetImageUnlocked, 1f);
	}

	public IdleIsland GetCurrentIdleIsland() {
		int page = horizontalScroll.CurrentPage;
		return idleIslands[page];
	}
}
