/*
 * Slides the construction island panel (objectRect) between three positions, a stored start
 * position, a center anchor and a point off to the right, and plays Spine ribbon and builder
 * animations when a building or the whole island is completed. Every slide is an iTween ValueTo
 * whose per-frame callback writes the tweened Vector3 back into objectRect. Awake must run first:
 * it records the start position that every return move targets and prepares the ribbon skeleton.
 * ShowHUDAndButton switches build mode: showing centers the island and then enables the build and
 * repair buttons, while hiding sends it back and resets the deck. Both completion animations reuse
 * one ribbon skeleton and one text object; the island version also adds a copy drawn behind, which
 * EndIslandCompleteAnimation destroys.
 */
using DBData;
using UnityEngine;
using TMPro;
using Spine;
using Spine.Unity;
using UnityEngine.UI;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.RT;

public class ConstructionHUDHandler : NavigableHUD
{
    public RectTransform centerTransform;
    /// <summary>
    /// Layout position captured in Awake; "back" moves return here and the off-screen target is
    /// measured from it.
    /// </summary>
    Vector3 initialTransform;
    public SkeletonGraphic ribbonAndBuilderSpine;
    public GameObject advanceButton;
    /// <summary>
    /// Holds the direction MoveOut last started; MoveIslandOut reads it to alternate, and its
    /// default of false means the first call slides the island out.
    /// </summary>
    bool canMoveOutScreen;
    public FXManager playerIslandFXManager;
    public TextMeshProUGUI ribbonTextMessage;
    public TextMeshProUGUI welcomeToIslandText;
    /// <summary>
    /// Copy made by SetupBackRibbon and destroyed by EndIslandCompleteAnimation.
    /// </summary>
    GameObject backCompleteRibbon;
    public Bone ribbonBone;

    private void Awake()
    {
        // Read before any tween moves the panel, so it holds the position set in the scene.
        initialTransform = objectRect.GetComponent<RectTransform>().localPosition;
        // Initialize runs before Skeleton is read on the next line.
        ribbonAndBuilderSpine.Initialize(false);
        ribbonBone = ribbonAndBuilderSpine.Skeleton.FindBone("b_text");
    }

    /// <summary>
    /// Each call reverses the last one: with the flag false it runs MoveOut(true) and slides out,
    /// and the next call returns the island with the other easing.
    /// </summary>
    public void MoveIslandOut()
    {
        if (canMoveOutScreen)
        {
            MoveOut(false, "EaseInSine");
        }
        else
        {
            MoveOut(true, "EaseOutSine");
        }
    }

    public override void ShowHUDAndButton(bool canShow, string easeType)
    {
        // These starting values are replaced in both branches below.
        Vector3 fromPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        Vector3 toPosition = new Vector3(objectButton.transform.localPosition.x, objectButton.transform.localPosition.y, objectButton.transform.localPosition.z);
        if (canShow)
        {
            fromPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
            toPosition = centerTransform.localPosition;

            // ActivateBuildButton goes through ExecuteDelayed with zero delay instead of being
            // called inline.
            this.ExecuteDelayed(ActivateBuildButton, 0f);
        }
        else
        {
            fromPosition = centerTransform.localPosition;
            toPosition = initialTransform;
            // When hiding, the build button goes off and the deck is switched back from build mode
            // before the slide starts.
            objectButton.Deactivate();
            app.view.deckView.SetDeckToSpinFromBuildMode();
        }
        // isEnabled takes the target state at once, while the island is still moving.
        this.isEnabled = canShow;
        // The Vector3 is interpolated over 0.8 s after a 0.2 s delay, and IslandGo receives each
        // intermediate value and assigns it to objectRect.
        iTween.ValueTo(objectRect.gameObject, iTween.Hash(
            "from", fromPosition,
            "to", toPosition,
            "time", 0.8f,
            "delay", 0.2f,
            "easeType", easeType,
            "onupdatetarget", this.gameObject,
            "onupdate", "IslandGo"
        ));
    }

    private void ActivateButton()
    {
        objectButton.Activate();
        // Every building base on the player island gets its repair button enabled along with the
        // main button.
        for(int i = 0; i < app.model.IslandsModel.PlayerIsland.BuildingBases.Count; i++)
        {
            app.model.IslandsModel.PlayerIsland.BuildingBases[i].EnableRepairButton();
        }
    }

    private void ActivateBuildButton()
    {
        ActivateButton();
        app.view.deckView.SetDeckToBuildMode();
    }

    private void IslandGo(Vector3 position)
    {
        objectRect.localPosition = position;
    }

    public void MoveIslandOnAdComplete()
    {
    }

    /// <summary>
    /// With canMoveOut true the target is 1200 units right of the start, so a start of (0,0,0) ends
    /// at (1200,0,0); with false it returns to the start from wherever it is. Unlike
    /// ShowHUDAndButton, this tween has no delay.
    /// </summary>
    void MoveOut(bool canMoveOut, string easeType)
    {
        Vector3 fromPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        Vector3 toPosition = new Vector3(objectButton.transform.localPosition.x, objectButton.transform.localPosition.y, objectButton.transform.localPosition.z);
        if (canMoveOut)
        {
            fromPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
            toPosition = initialTransform + Vector3.right * 1200;
        }
        else
        {
            fromPosition = objectRect.localPosition;
            toPosition = initialTransform;
        }
        // Recorded as soon as the tween starts, so a second MoveIslandOut during the slide already
        // reverses it.
        canMoveOutScreen = canMoveOut;

        iTween.ValueTo(objectRect.gameObject, iTween.Hash(
            "from", fromPosition,
            "to", toPosition,
            "time", 0.8f,
            "easeType", easeType,
            "onupdatetarget", this.gameObject,
            "onupdate", "IslandGo"
        ));
    }

    /// <summary>
    /// Plays a one-off builder overlay at a world position on a clone of the ribbon skeleton, so
    /// the shared ribbon is left untouched.
    /// </summary>
    public void PlayBuilderAnimation(Vector3 position)
    {
        // Created under this transform, then moved at the reparent below under the ribbon's own
        // parent so it sits in the same hierarchy.
        SkeletonGraphic thisSpine = Instantiate(ribbonAndBuilderSpine, transform, false);
        // The clone's text child is removed so only the builder art appears.
        if (thisSpine.GetComponentInChildren<TextMeshProUGUI>())
        {
            Destroy(thisSpine.GetComponentInChildren<TextMeshProUGUI>().gameObject);
        }
        thisSpine.gameObject.Activate();
        thisSpine.transform.position = position;
        thisSpine.transform.SetParent(ribbonAndBuilderSpine.transform.parent);
        thisSpine.Initialize(false);
        thisSpine.AnimationState.SetAnimation(0, "buildingOverlay", false);
        // Update(0) applies the new animation's first pose immediately.
        thisSpine.Update(0);
        playerIslandFXManager.PlayFXOnce("BuildOverlay", position, 3f);
        // The clone is removed after 2.5 s, while the FX call above is given 3 s.
        Destroy(thisSpine.gameObject, 2.5f);
    }

    /// <summary>
    /// Shows the island-complete ribbon 200 units below center, then layers a back copy, flies the
    /// island in over 0.5 s and shows the large completion text; the advance button is enabled for
    /// the player to continue.
    /// </summary>
    public void PlayIslandCompleteAnimation()
    {
        advanceButton.Activate();
        ribbonAndBuilderSpine.gameObject.Activate();
        ribbonAndBuilderSpine.transform.localPosition = Vector3.up * -200;
        ribbonAndBuilderSpine.Initialize(false);
        ribbonAndBuilderSpine.AnimationState.SetAnimation(0, "island_complete_appear", false);
        // Queued with zero delay, so the looping pose starts as soon as the appear animation ends.
        ribbonAndBuilderSpine.AnimationState.AddAnimation(0, "island_complete_loop", true, 0f);
        ribbonAndBuilderSpine.AnimationState.Update(0);
        playerIslandFXManager.PlayFXOnce("IslandComplete", Vector3.zero, -1f);
        // Copied after the ribbon is positioned and animated, so the copy starts from the same
        // place.
        SetupBackRibbon(ribbonAndBuilderSpine.gameObject);
        MoveIslandBackOnComplete(0.5f);
        SetRibbonTextToIslandComplete(true);
    }
    void IslandToCenter()
    {
        objectRect.localPosition = centerTransform.localPosition;
    }

    /// <summary>
    /// The copy keeps the original's parent, scale and local position but plays the "_back"
    /// animations, and its Canvas sortingOrder of -10 draws it behind; the ribbon object must carry
    /// a Canvas component.
    /// </summary>
    void SetupBackRibbon(GameObject originalRibbon)
    {
        backCompleteRibbon = Instantiate(originalRibbon.gameObject);
        backCompleteRibbon.transform.SetParent(originalRibbon.transform.parent);
        backCompleteRibbon.transform.localScale = originalRibbon.transform.localScale;
        backCompleteRibbon.transform.localPosition = originalRibbon.transform.localPosition;
        SkeletonGraphic thisRibbonSpine = backCompleteRibbon.GetComponent<SkeletonGraphic>();
        thisRibbonSpine.AnimationState.SetAnimation(0, "island_complete_appear_back", false);
        thisRibbonSpine.AnimationState.AddAnimation(0, "island_complete_loop_back", true, 0f);
        thisRibbonSpine.AnimationState.Update(0);
        backCompleteRibbon.GetComponent<Canvas>().sortingOrder = -10;
    }

    /// <summary>
    /// Building completion uses the same ribbon 500 units above center with smaller text; the
    /// follow-up clip is queued without looping, and the ribbon is dismissed 2 s later.
    /// </summary>
    public void PlayBuildingCompleteAnimation()
    {
        ribbonAndBuilderSpine.gameObject.Activate();
        ribbonAndBuilderSpine.transform.localPosition = Vector3.up * 500;
        ribbonAndBuilderSpine.Initialize(false);
        ribbonAndBuilderSpine.AnimationState.SetAnimation(0, "building_complete_appear", false);
        ribbonAndBuilderSpine.AnimationState.AddAnimation(0, "building_complete_loop", false, 0f);
        ribbonAndBuilderSpine.AnimationState.Update(0);
        playerIslandFXManager.PlayFXOnce("BuildingComplete", ribbonAndBuilderSpine.transform.position, 3f);
        SetRibbonTextToBuildingComplete(true);        
        this.ExecuteDelayed(EndBuildingCompleteAnimation, 2);
    }

    public void EndBuildingCompleteAnimation()
    {
        // Re-initializing before swapping in the disappear clip restarts the skeleton from its
        // setup pose.
        ribbonAndBuilderSpine.Initialize(false);
        ribbonAndBuilderSpine.AnimationState.SetAnimation(0, "building_complete_desapear", false);
        ribbonAndBuilderSpine.AnimationState.Update(0);
        SetRibbonTextToBuildingComplete(false);
    }

    /// <summary>
    /// Reverses PlayIslandCompleteAnimation: hides the advance button, plays the disappear clip,
    /// removes the back copy and hides the text.
    /// </summary>
    public void EndIslandCompleteAnimation()
    {
        advanceButton.Deactivate();
        ribbonAndBuilderSpine.Initialize(false);
        ribbonAndBuilderSpine.AnimationState.SetAnimation(0, "island_complete_desapear", false);
        ribbonAndBuilderSpine.AnimationState.Update(0);
        // The copy made behind the island by SetupBackRibbon leaves with the ribbon.
        Destroy(backCompleteRibbon);
        SetRibbonTextToIslandComplete(false);
    }

    public void MoveIslandOnComplete()
    {
        Vector3 fromPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        Vector3 distance = (Vector3.up * -60) + (Vector3.forward * 60);

        // MoveBy is relative: the island shifts 60 units down and 60 along z from wherever it is,
        // over 0.5 s.
        iTween.MoveBy(objectRect.gameObject, iTween.Hash("amount", distance, "time", 0.5f, "easeType", iTween.EaseType.easeInOutSine));
        // The fireworks start after the same 0.5 s, once the move has ended, at the island's
        // resulting world position.
        this.ExecuteDelayed(delegate
        {
            playerIslandFXManager.PlayFXOnce("Fireworks", objectRect.position, 10);
        }, .5f);
    }

    /// <summary>
    /// Pulls the island in from far along z to the center anchor; time defaults to 2 s, and the
    /// island-complete animation passes 0.5 s.
    /// </summary>
    public void MoveIslandBackOnComplete(float time = 2)
    {
        Vector3 fromPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);
        // The jump to z = 6000 happens first so the tween's starting value, read just below, is
        // the far point.
        objectRect.localPosition = Vector3.forward * 6000;
        
        Vector3 toPosition = centerTransform.localPosition;
        fromPosition = new Vector3(objectRect.localPosition.x, objectRect.localPosition.y, objectRect.localPosition.z);

        SoundManager.instance.PlaySoundEffect("Play_MoveIsland");
        iTween.ValueTo(objectRect.gameObject, iTween.Hash(
            "from", fromPosition,
            "to", toPosition,
            "time", time,
            "easeType", iTween.EaseType.easeInSine,
            "onupdatetarget", this.gameObject,
            "onupdate", "BackFromUpgrade"
        ));
    }

    void BackFromUpgrade(Vector3 position)
    {
        objectRect.localPosition = position;
    }

    /// <summary>
    /// The single ribbonTextMessage is reparented to the ribbon and reset to its local origin, so
    /// it follows the ribbon; the building and island variants share it, and the last call sets its
    /// text and size.
    /// </summary>
    void SetRibbonTextToBuildingComplete(bool canEnable)
    {
        ribbonAndBuilderSpine.Initialize(false);
        ribbonTextMessage.text = Localization.Instance.GetText("island_completed_building");
        ribbonTextMessage.fontSize = 28;
        ribbonTextMessage.transform.SetParent(ribbonAndBuilderSpine.transform);
        ribbonTextMessage.transform.ResetPosition();
        ribbonTextMessage.gameObject.SetActive(canEnable);
    }

    void SetRibbonTextToIslandComplete(bool canEnable)
    {
        ribbonAndBuilderSpine.Initialize(false);
        ribbonTextMessage.text = Localization.Instance.GetText("island_completed_island");
        ribbonTextMessage.fontSize = 48;
        ribbonTextMessage.transform.SetParent(ribbonAndBuilderSpine.transform);
        ribbonTextMessage.transform.ResetPosition();
        // The island text sits 150 units below the ribbon's center, after the reset above.
        ribbonTextMessage.transform.localPosition = Vector2.up * -150;
        ribbonTextMessage.gameObject.SetActive(canEnable);
    }
}
