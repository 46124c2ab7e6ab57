/*
 * Gathers one reference to each sub-model (gameplay, in-game play, islands, idle islands,
 * roulette, treasures, user, quests, contextual popups and shop), serialized on the component. Its
 * properties hand out or replace those references with no checks. Other code reaches the
 * sub-models through app.model, for example app.model.IslandsModel in the idle and tutorial code.
 */
using UnityEngine;

public class MVCModel : MVCElement
{
	[SerializeField]
	private GameplayModel gameplayModel;
	[SerializeField]
	private InGamePlayModel inGameplayModel;
	[SerializeField]
	private IslandsModel islandsModel;
	[SerializeField]
	private IslandsIdleModel islandsIdleModel;
	[SerializeField]
	private RouletteModel rouletteModel;
	[SerializeField]
	private TreasuresModel treasuresModel;
	[SerializeField]
	private UserModel userModel;
	[SerializeField]
	private QuestsModel questsModel;
	[SerializeField]
	private ContextualPopupModel contextualPopupModel;
    [SerializeField]
    private ShopModel shopModel;

	/// <summary>
	/// The setters replace only the reference held here, so a model swapped in at runtime is what
	/// every later app.model lookup returns.
	/// </summary>
	public GameplayModel GameplayModel
	{
		get { return gameplayModel; }
		set { gameplayModel = value; }
	}

	public RouletteModel RouletteModel
	{
		get { return rouletteModel; }
		set { rouletteModel = value; }
	}

	public InGamePlayModel InGameplayModel
	{
		get { return inGameplayModel; }
		set { inGameplayModel = value; }
	}

	public IslandsModel IslandsModel
	{
		get { return islandsModel; }
		set { islandsModel = value; }
	}

	public IslandsIdleModel IslandsIdleModel
	{
		get { return islandsIdleModel; }
		set { islandsIdleModel = value; }
	}

	public TreasuresModel TreasuresModel
	{
		get { return treasuresModel; }
		set { treasuresModel = value; }
	}

	public UserModel UserModel
	{
		get { return userModel; }
		set { userModel = value; }
	}

	public QuestsModel QuestsModel
	{
		get { return questsModel; }
		set { questsModel = value; }
	}

	public ContextualPopupModel ContextualPopupModel
	{
		get { return contextualPopupModel; }
		set { contextualPopupModel = value; }
	}
    public ShopModel ShopModel
    {
        get { return shopModel; }
        set { shopModel = value; }
    }

}
