/*
 * Holds player state copied from the server user record at login, as public fields that other code
 * reads directly.
 */
using System.Collections.Generic;
using DBData;

public class UserModel : MVCElement {
	public PetType activePet;
	public List<Pet> pets;

	public RouletteType RouletteType;
	public List<SingleTimeChest> SingleTimeChests;
	public DailyOffers DailyOffers;
	public UserQuests UserQuests;
	public PlayerStatus PlayerStatus;
	public Analytics Analytics;
	public PurchasesInfo PurchasesInfo;
	public InviteInfo InviteInfo;


}
