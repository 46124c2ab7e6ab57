/*
 * Holds the game's fixed string keys and numbers in one static class: a store link picked by
 * platform, animation and sound names grouped by object, card and slice identifiers, time
 * conversions and island unlock thresholds. The nested structs carry only const members and act as
 * named groups, so callers read values such as Constants.Animations.Pet.Idle without creating
 * anything. Other code compares or passes these strings as they are, so changing one means the
 * asset, animation or data value it matches must change with it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static class Constants
{
	/// <summary>
	/// Chosen on every read from Application.platform: iPhone players get the iOS store listing,
	/// and every other platform, including the editor, gets the Google Play listing.
	/// </summary>
	public static string StoreLink
	{
		get
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return "https://itunes.apple.com/app/king-boom/id1236245454";
			}

			return "https://play.google.com/store/apps/details?id=com.syrevex.games.kingboom";
		}
	}

	//Associacao de settings para as animacoes de cada objeto
	public struct Animations
	{
		public struct Icons
		{
			public const string Attack = "attack";
			public const string Shield = "shield";
			public const string Steal = "steal";
			public const string MoreSpins = "spins";
		}

		/// <summary>
		/// Animation names for the pet skeleton; they must match the animation names in the loaded
		/// skeleton data exactly, including case.
		/// </summary>
		public struct Pet
		{
			public const string Idle = "Idle";
			public const string Hungry = "Hungry";
			public const string Laugh = "Laugh";
			public const string Sad = "Sad";
			public const string Panic = "Panic";
			public const string Greet = "Greet";
			public const string Celebrate = "Celebrate";
			public const string Celebrate2 = "Celebrate2";
			public const string StealPre = "Steal_Pre";
			public const string StealPos = "Steal_Pos";
			public const string StealSwing = "Steal_Swing";
			public const string Locked = "Locked";
			public const string Unlock = "Unlock";
			public const string Unselected = "Unselected";
			public const string LevelUp = "Level_Up";
		}

		/// <summary>
		/// Deck and cannon names are lower-case words joined by underscores, unlike the capitalised
		/// Pet names; copy each spelling exactly, since lookups match the whole string.
		/// </summary>
		public struct Deck
		{
			public const string CannonAppear = "cannon_appear";
			public const string CannonDisappear = "cannon_desappear";
			public const string CannonIdle = "cannon_idle";
			public const string CannonIdlePowerShot = "cannon_idle_powerShot";
			public const string CannonShoot = "cannon_shoot";
			public const string CannonShootPowerShot = "cannon_shoot_powerShot";
			public const string CannonLoadPowerShot = "cannon_load_powerShot";
			public const string Travel = "travel";
			public const string TravelBack = "travelBack";
			public const string ScopeAppear = "scope_appear";
			public const string ScopeDisappear = "scope_desappear";
			public const string BuildButtonAppear = "buildButton_appear";
			public const string BuildButtonDisappear = "buildButton_desappear";
			public const string BuildButtonIdle = "buildButton_idle";
			public const string SpinButtonAppear = "spinButton_appear";
			public const string SpinButtonIdle = "spinButton_idle";
			public const string SpinButtonPush = "spinButton_push";
			public const string SpinButtonPushNoSpins = "spinButton_pushNoSpins";
		}

		public struct CannonBall
		{
			public const string Idle = "cannonBall_idle";
			public const string Load = "cannonBall_load";
			public const string LoadPowerShot = "cannonBall_load_powerShot";
		}

		public struct SpinFluid
		{
			public const string Movement = "movement";
			public const string Idle = "idle";
		}

		public const string startRoulette = "Start_Spinning";
	}

	public struct AttackAnimations
	{
		public const float cannonNormalizedAngle = 0.6849315f;  // o valor usado na spine equivale a este percentual do total 
		public const float cannonAngleLimit = 7.3f;				// este eh o valor maximo para o qual a seta aponta na esquerda
		public const float waitTimeToShootCannonBall = 1.76f;	// valor em segundos
	}

	/// <summary>
	/// Card identifiers; powerShot, easySteal and sliceUpgrade hold the same strings that
	/// PowerUpCard.GetResource compares its resource field against, and pet equals what
	/// PetCard.GetEffectName returns.
	/// </summary>
	public struct Cards
	{
		public const string coins = "Cash";
		public const string spins = "spins";
		public const string gems = "Gems";
		public const string powerShot = "attack";
		public const string easySteal = "steal";
		public const string sliceUpgrade = "wheel";
		public const string pet = "pet";
		public const string resourceType = "resource";
		public const string powerUpType = "powerup";
	}

	public struct SliceName
	{
		public const string goldTier1 = "Gold1";
		public const string goldTier2 = "Gold2";
		public const string goldTier3 = "Gold3";
		public const string goldTier4 = "Gold4";
		public const string goldTier5 = "Gold5";
		public const string goldTier6 = "Gold6";
		public const string MoreSpins = "MoreSpins";
		public const string Attack = "Attack";
		public const string Steal = "Steal";
		public const string Shield = "Shield";
	}
	/// <summary>
	/// Sound effect name for the start of a spin, paired with Animations.startRoulette.
	/// </summary>
	public struct SoundEffects
	{
		public const string startRoulette = "Start_Spinning_SFX";


	}

	public struct TimeValues
	{
		/// <summary>
		/// Derived at compile time as doubles: 60 seconds per minute, 60 × 60 = 3600 per hour, 3600
		/// × 24 = 86400 per day.
		/// </summary>
		public const double secondsInMinutes = 1 * 60;
		public const double secondsInHour = secondsInMinutes * 60;
		public const double secondsInDay = secondsInHour * 24;
	}

	public struct UniversalTimers
	{
		public const float buildingScalers = 1.0f;
	}

	public struct UnlockIslandRequirement
	{
		public const int IdleWorkers = 2;
		public const int Multiplier2 = 2;
		public const int Missions = 1;
	}
}
