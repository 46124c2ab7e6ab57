/*
 * Holds one island's serialized scene data and its list of buildings, exposing each field through
 * a plain get/set property. The derived lists buildingsCurrentNumbers and builtBuildings are
 * rebuilt on every read by walking the buildings in order, so their indices line up with
 * BuildingBases. Other methods act on all the buildings together: they toggle the target buttons,
 * find the building holding the treasure, or check whether any building is built. An island tagged
 * AttackIsland hides itself in Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class Island : MonoBehaviour
{

	[SerializeField] private String ownerId;
	/// <summary>
	/// Order matters: the index of each building here is the one GetIndexOfBuildingBase returns and
	/// the one used by the derived per-building lists.
	/// </summary>
	[SerializeField] private List<BuildingBase> buildings;
	[SerializeField] private List<Image> buttonPositionGraphics;
	[SerializeField] private int shields;
	[SerializeField] private int islandNumber;
	[SerializeField] private bool isUnlocked;
	[SerializeField] private bool isCompleted;
	[SerializeField] private SkeletonGraphic islandSpine;
	[SerializeField] private Vector3 starPosition;
	[SerializeField] private GameObject shieldGO;
    [SerializeField] private GameObject islandCeiling;
    [SerializeField] private GameObject islandFloor;

    public string OwnerId
    {
        get
        {
            return ownerId;
        }
        set
        {
            ownerId = value;
        }
    }

    public List<BuildingBase> BuildingBases
    {
        get
        {
            return this.buildings;
        }
        set
        {
            this.buildings = value;
        }
    }

    public List<Image> ButtonPositionGraphics
    {
        get
        {
            return this.buttonPositionGraphics;
        }
        set
        {
            this.buttonPositionGraphics = value;
        }
    }

    public int Shields
    {
        get
        {
            return this.shields;
        }
        set
        {
            this.shields = value;
        }
    }

    public int IslandNumber
    {
        get
        {
            return this.islandNumber;
        }
        set
        {
            this.islandNumber = value;
        }
    }

    public bool IsUnlocked
    {
        get
        {
            return this.isUnlocked;
        }
        set
        {
            this.isUnlocked = value;
        }
    }

    public bool IsCompleted
    {
        get
        {
            return this.isCompleted;
        }
        set
        {
            this.isCompleted = value;
        }
    }

    public SkeletonGraphic IslandSpine
    {
        get
        {
            return this.islandSpine;
        }
        set
        {
            this.islandSpine = value;
        }
    }

    public Vector3 StartPostion
    {
        get
        {
            return this.starPosition;
        }
        set
        {
            this.starPosition = value;
        }
    }

    public GameObject ShieldGO
    {
        get
        {
            return this.shieldGO;
        }
        set
        {
            this.shieldGO = value;
        }
    }

    public GameObject IslandCeiling
    {
        get
        {
            return islandCeiling;
        }
        set
        {
            islandCeiling = value;
        }
    }

    public GameObject IslandFloor
    {
        get
        {
            return islandFloor;
        }
        set
        {
            islandFloor = value;
        }
    }

    // Full property, used by server api
    public List<int> buildingsCurrentNumbers
    {
        get
        {

            // Builds a new list on each access, one entry per building in list order; for example,
            // three buildings give three numbers, with index 0 taken from buildings[0].
            List<int> _tmpList = new List<int> ();
            for (int i = 0; i < buildings.Count; i++)
            {
                _tmpList.Add (buildings [i].CurrentActiveBuildingNumber);
            }

            return _tmpList;
        }
    }

    void Awake ()
    {
    }

    public List<bool> builtBuildings
    {
        get
        {

            // Same pattern as buildingsCurrentNumbers: a fresh list of IsBuilt flags, aligned by
            // index with BuildingBases.
            List<bool> _tmpList = new List<bool> ();
            for (int i = 0; i < buildings.Count; i++)
            {
                _tmpList.Add (buildings [i].IsBuilt);
            }

            return _tmpList;
        }
    }

    public void EnableActionButtons ()
    {
        // Every building's target button is enabled, whether the building is built or not.
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings [i].IsBuilt)
            {
            }
            
            buildings [i].EnableTargetButton ();
        }
    }

    public void DisableActionButtons ()
    {
        for (int i = 0; i < buildings.Count; i++)
        {
            buildings [i].DisableTargetButton ();
        }
    }

    /// <summary>
    /// Returns the first building whose HoldsMysteryTreasue is set; if none is set it falls back to
    /// the first building, and on an empty list buildings[0] throws ArgumentOutOfRangeException.
    /// </summary>
    public RectTransform GetBuildingWithChestRect ()
    {
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings [i].HoldsMysteryTreasue) return buildings [i].GetComponent<RectTransform> ();
        }

        return buildings [0].GetComponent<RectTransform> ();
    }

    // Use this for initialization
    void Start ()
    {
		// Islands tagged AttackIsland start hidden and stay hidden until something calls
		// SetActive(true) on them.
		if (this.gameObject.tag == "AttackIsland") {
            this.gameObject.SetActive (false);
        }
    }

    public int GetIndexOfBuildingBase (BuildingBase buildingBase)
    {
        // Returns -1 when the building is not in this island's list.
        return BuildingBases.IndexOf (buildingBase);
    }

    public bool IsIslandEmpty ()
    {
        // An island with no buildings counts as empty, since the loop never finds a building that
        // IsBuilt.
        for (int i = 0; i < buildings.Count; i++)
        {
            if (buildings [i].IsBuilt)
                return false;
        }
        return true;
    }
}
