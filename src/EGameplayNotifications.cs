/// <summary>
/// Slots of InGamePlayModel.canNotify, named after the code that sets each one.
/// </summary>
public enum EGameplayNotifications
{
    IdleBank,       // 0: IslandsIdleController, the bank is full
    BuildFunds,     // 1: IslandsController.CheckIfHaveEnoughFunds
    Keys,           // 2: TreasuresController, a key can be claimed
    FriendGifts,    // 3: FriendGiftList, a friend's gift is waiting
    DailyRewards,   // 4: StoreHUDHandler.CheckForNotification
    Pets            // 5: PetController.CheckUpgradablePets
}
