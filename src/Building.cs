/*
 * Holds one building variant's editor-set data (type, index, sprites, effect object and image) and
 * works out its price from the island model. Awake finds the BuildingBase among its parents.
 * GetBuildingPrice then reads the model's three-level price table using the island number, this
 * base's position in the island's base list and this building's number. The Price getter calls it
 * on every read, so Price must not be read before Awake has run.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Building : MonoBehaviour
{
    #region SerializeFields
    [SerializeField] private Vector3 basePosition;
    [SerializeField] private BuildingType buildingType;
    [SerializeField] private int currentBuildingNumber;
    [SerializeField] private GameObject fxGameObject;
    [SerializeField] public Image buildingImage;
    [SerializeField] private double price;
    [SerializeField] public Sprite buildingSprite;
    [SerializeField] public Sprite buildingDamagedSprite;
    #endregion

    #region Properties
    public Vector3 BasePosition
    {
        get { return basePosition; }
        set { basePosition = value; }
    }

    public BuildingType BuildingType
    {
        get { return buildingType; }
        set { buildingType = value; }
    }

    public int CurrentBuildingNumber
    {
        get { return currentBuildingNumber; }
        set { currentBuildingNumber = value; }
    }

    public GameObject FXGameObject
    {
        get { return fxGameObject; }
        set { fxGameObject = value; }
    }

    public Image BuildingImage
    {
        get { return buildingImage; }
        set { buildingImage = value; }
    }

    public double Price
    {
        get {
            // Each read recomputes the price and overwrites the serialized field, so a value given
            // to the setter lasts only until the next read.
            price = GetBuildingPrice();
            return price;
        }
        set { price = value; }
    }
    #endregion

    private BuildingBase _buildingBase;

    private void Awake()
    {
        if (_buildingBase == null)
        {
            _buildingBase = transform.GetComponentInParent<BuildingBase>();
        }
    }

    public double GetBuildingPrice() {
        int islandIndex = _buildingBase.Island.IslandNumber;
        // The base is found by GameObject name, so the first base with a matching name wins.
        // FindIndex returns -1 when no name matches.
        int baseIndex = _buildingBase.Island.BuildingBases.FindIndex(x => x.name == this._buildingBase.name);
        // For example, island 2, base at position 1 and building number 3 read
        // BuildingsPrices[2][1][3].
        return _buildingBase.app.model.IslandsModel.BuildingsPrices[islandIndex][baseIndex][this.currentBuildingNumber];
    }
}
