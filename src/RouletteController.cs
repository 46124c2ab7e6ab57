/*
 * Runs the spin wheel screen. It reacts to named in-game notifications, reads the wheel tables
 * from server config, checks and spends the spin resource through the inventory manager, and
 * starts the wheel. Once the wheel reports its slice, it grants the prize, moves the game status
 * into attack or steal where needed, and tells the wheel to decelerate. A spin goes through
 * "roulette.spin" (count check, then spend and spin), then "roulette.waiting" (grant, then
 * decelerate), then "roulette.Stopped" (effects and button re-enable). State is shared through
 * app.model.RouletteModel, mainly SpinsLeft, currentMultiplier and nextWaveCompletionDate. One
 * timer coroutine refreshes the refill countdown every second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Core;

/// <summary>
/// Receives its work through OnInGamePlayNotification; the inherited app gives it the model, views,
/// HUD manager and the other controllers.
/// </summary>
public class RouletteController : InGamePlayNotifiable
{	
	// Local Members	
	public RouletteView rouletteView;
	/// <summary>
	/// Seconds to wait before the cash result effects play. Each result resets it to 1, and it
	/// drops to 0 when no multiplier animation plays.
	/// </summary>
	float delayAnimation;
	/// <summary>
	/// Handle of the running Co_RouletteTimer. While it is non-null, CheckSpinsStatus will not
	/// start a second countdown loop.
	/// </summary>
	Coroutine timer = null;

	#region Default inherited modules

	/// <summary>
	/// Hides the base OnDestroy and does not call it; it only stops this object's coroutines.
	/// </summary>
	private new void OnDestroy()
	{
		this.StopAllCoroutines();
		if (timer != null)
		{
			StopCoroutine(timer);
		}

		// Clearing the handle means a later CheckSpinsStatus on this object would start a fresh
		// timer instead of trusting a stopped one.
		timer = null;
	}

	/// <summary>
	/// Plays idle music. When the status is already past the splash and lies in the attack or steal
	/// range, it regenerates the target islands and sends the matching result notification again,
	/// so play re-enters that result at start.
	/// </summary>
	public override void MVCStart()
	{
		SoundManager.instance.PlayBGMusic("Music_Idle");

		if (app.gameStatus > GameStatus.GAMEPLAY_SPLASH)
		{
			app.hudManager.interactionManager.DisableAllTouches();
			// Both ranges rely on enum order and are half-open: a status equal to GAMEPLAY_STEAL
			// takes the steal branch, and one at GAMEPLAY_BONUS or above takes neither.
			if (app.gameStatus >= GameStatus.GAMEPLAY_ATTACK && app.gameStatus < GameStatus.GAMEPLAY_STEAL)
			{
				app.controller.IslandController.GenerateIslandToAttack(app.gameStatus, () =>
				{
					app.InGamePlayNotify("Attack.Result");
				});
			}
			else if (app.gameStatus >= GameStatus.GAMEPLAY_STEAL && app.gameStatus < GameStatus.GAMEPLAY_BONUS)
			{
				app.controller.IslandController.GenerateIslandsToSteal(app.gameStatus, () =>
				{
					app.InGamePlayNotify("Steal.Result");
				});
			}
		}
	}

	/// <summary>
	/// Dispatches on the action name; names matching no case do nothing, and the Decelerating and
	/// move cases are accepted but empty. Arguments are cast without checks, so senders must pass a
	/// SliceComponent in data[0] for "roulette.waiting", a SliceComponent target for
	/// "roulette.Stopped", a boxed int for "send.spins.to.server" and an Action (or null) for
	/// "Out.Spins".
	/// </summary>
	public override void OnInGamePlayNotification(string action, UnityEngine.Object target, params object[] data)
	{
		switch (action)
		{
			case "start.one":
					// Gives the static RouletteUtils the same app instance before the wheel tables
					// are loaded into the model.
					RouletteUtils.app = app;

					// Each "start.one" overwrites the slice chance, value and upgrade tables with
					// the current server config.
					app.model.RouletteModel.wheelSliceChances = app.serverJsonManager.GetDictionaryOfIntList("Wheel_SliceChance");
					app.model.RouletteModel.wheelSliceValues = app.serverJsonManager.GetDictionaryOfIntList("Wheel_SliceValues");
					app.model.RouletteModel.wheelUpgradeOrder =app. serverJsonManager.GetIntList("Wheel_UpgradeOrder");
				break;

				case "start.two":
					// The second start phase builds the wheel and its view pieces, then runs the
					// spin check, which may start the refill timer.
					app.model.RouletteModel.rouletteReference.InitiateRoulette();
					app.view.rouletteView.SetUpSpinCounterSlider();
					app.view.rouletteView.SetTimerBGColor();
					app.view.rouletteView.GetCashKing();
					
					CheckSpinsStatus();
				break;

			case "roulette.toggle":
				ToggleSpinMultiplier();
				break;

			case "roulette.spin":
				// The spin count is fetched first; RouletteSpinAction then either spends and spins
				// or opens the out-of-spins popup.
				isOutOfSpins(RouletteSpinAction);
				break;

			case "roulette.waiting":
				RouletteWaitForDB(data[0]);
				break;

			case "roulette.Stopped":
				// The result effects run first; RouletteStoppedActions then counts the spin and
				// re-enables the button once the spin count has been fetched.
				RouletteResultNotification(target);

				RouletteStoppedActions();
				break;

			case "roulette.Decelerating":
				break;

			case "roulette.Disable.Button":
				DisableRouletteButton();
				break;

			case "roulette.Enable.Button":
				// EnableRouletteButton checks the same condition again, so the button only comes
				// back while the roulette is the bottom screen.
				if(CanEnableRoulette())
					EnableRouletteButton();
				break;

			case "start.attack.process":
				DisableRouletteButton();
				break;

			case "back.attack":
				// The bottom screen is set before EnableRouletteButton so that its
				// CanEnableRoulette check passes.
				app.hudManager.screenNavigationHandler.currentBottomGameScreen = BottomGameScreens.Roulette;
				EnableRouletteButton();

				// After 2 s the spin check runs. With no spins, the callback becomes the popup's
				// onClose, so the startup queue or tutorials and the screen switch wait until the
				// popup closes. With spins left, it runs at once.
				this.ExecuteDelayed(() =>
				{
					app.controller.rouletteController.CheckOutOfSpins(() =>
					{
						if (app.NeedStartup())
						{
							this.ExecuteDelayed(() =>
							{
								app.StartStartupQueue();
							});
						}
						else
						{
							this.ExecuteDelayed(() =>
							{
								app.hudManager.CheckStartupTutorials();
							}, 1.5f);
						}

						FlowManager.SetScreen(FlowManager.screen.Roulette);
					});
				}, 2f);
				break;
			
			case "back.steal":
				// Same flow as back.attack, except the bottom screen and the spin button are left
				// as they are.
				this.ExecuteDelayed(() =>
				{
					app.controller.rouletteController.CheckOutOfSpins(()=>
					{
						if (app.NeedStartup())
						{
							this.ExecuteDelayed(() =>
							{
								app.StartStartupQueue();
							});
						}
						else
						{
							this.ExecuteDelayed(() =>
							{
								app.hudManager.CheckStartupTutorials();
							}, 1.5f);
						}
						FlowManager.SetScreen(FlowManager.screen.Roulette);
					});
				}, 2f);
				break;

			case "Spins.Fill":
				SpinFill();
				break;

			case "send.spins.to.server":
				// The payload must be a boxed int; any other boxed type makes this unboxing throw.
				int spinsToAdd = (int)data[0];
				// The callback gets the new spin total from the inventory. It logs the earn,
				// stores the total in model and inventory, and refreshes the local notification.
				InventoryManager.instance.AddSpins(spinsToAdd, app.model.RouletteModel.nextWaveCompletionDate, (spins)=>
				{
					//Analytics
					string RESOURCE_EARN_EVENT = "Resource_Earn";
					Dictionary<string,string> analytics = new Dictionary<string, string>();
					analytics.Add("Resource",DBData.UserResources.Spins.ToString());
					analytics.Add("Resource_Value",spinsToAdd.ToString());
					analytics.Add("Source","Time");
					AnalyticsPlugin.LogEvent(RESOURCE_EARN_EVENT, analytics);
					
					UpdateSpinsValue(spins);
					RouletteUtils.SetLocalNotification();

					// A zero or negative amount still stores the returned total but shows no earn
					// popup or HUD refresh.
					if((int)data[0] > 0)
					{
						app.view.rouletteView.ShowEarnSpinsFromRoulette((int)data[0]);
						app.view.rouletteView.UpdateSpinsValueHUD();	
					}
				});
				break;

			case "Out.Spins":
				// A null payload is allowed by the cast and reaches the popup as a null close
				// action.
				OutOfSpins((Action) data[0]);
				break;

			case "move.roulette.out":
				break;
			
			case "move.roulette.in":
				break;
		}
	}

	/// <summary>
	/// Keeps the model's SpinsLeft and the inventory's local copy equal. There is no range check,
	/// so a negative value passes through as given.
	/// </summary>
	public void UpdateSpinsValue(int spins)
	{
		app.model.RouletteModel.SpinsLeft = spins;
		InventoryManager.instance.UpdateLocalResource(DBData.UserResources.Spins, spins);
	}
	
	/// <summary>
	/// Reads the spin count and decides whether a refill wave is due. If so, it stores the count
	/// and, past app start, asks the server for status, next wave time and current time, then
	/// recomputes waves and the local notification and starts the timer once.
	/// </summary>
	public void CheckSpinsStatus()
	{
		InventoryManager.instance.GetResource(DBData.UserResources.Spins, this.addAction<double>((spins) =>
		{
			// && binds tighter than ||. Example with max 50: 20 spins and a wave time already
			// passed takes the first clause; 60 spins take the second only when the wave date's
			// year is not 1970.
			if (spins < app.model.RouletteModel.rouletteMaxSpins && DateTime.UtcNow >= app.model.RouletteModel.nextWaveCompletionDate ||
			    spins >= app.model.RouletteModel.rouletteMaxSpins && app.model.RouletteModel.nextWaveCompletionDate.Year != 1970)
			{
				UpdateSpinsValue((int)spins);
				if (app.gameStatus > GameStatus.GAMEPLAY_APPSTART)
				{
					UserDB.GetSpins((spinsLeft, nextEarned, currentTime, status) =>
					{
						app.gameStatus = status;
						// Stores the count read by the outer fetch, not the spinsLeft value the
						// server passes in.
						UpdateSpinsValue((int) spins);
						app.model.RouletteModel.nextWaveCompletionDate = nextEarned;
						RouletteUtils.CalculateWavesPassed(currentTime);
						RouletteUtils.SetLocalNotification();

						// The guard keeps repeated status checks from stacking several countdown
						// loops.
						if (timer == null)
						{
							timer = StartCoroutine(Co_RouletteTimer());
						}
					});
				}
			}
			else
			{
				//This ensures the notification off the roulette spins will be shown even after destroying the roulette view.
				RouletteUtils.SetLocalNotification();
			}
		}), true);
	}
	
	/// <summary>
	/// True only while the bottom screen is the roulette.
	/// </summary>
	bool CanEnableRoulette()
	{
		if (app.hudManager.screenNavigationHandler.currentBottomGameScreen == BottomGameScreens.Roulette)
			return true;
		
		return false;
	}

	public void SpinFill()
	{
		CheckSpinsStatus();
	}

	/// <summary>
	/// Below GAMEPLAY_SPLASH neither the popup opens nor onClose runs.
	/// </summary>
	public void OutOfSpins(Action onClose)
	{
		if (app.gameStatus >= GameStatus.GAMEPLAY_SPLASH)
		{
			app.hudManager.popUpsHandler.outOfSpinsContextualHUD.Open(onClose);
			RouletteUtils.SetLocalNotification();
		}
	}

	void RouletteSpinAction(bool isOutOfSpins)
	{
		if(!isOutOfSpins)
		{
			// The local count drops by the multiplier right away, for example 10 spins at x3 shows
			// 7. isOutOfSpins later overwrites it with the inventory value when the two differ.
			SubtractSpins();
                
			//2. Start wheel spin
			app.model.RouletteModel.rouletteReference.Spin();

			//3. Nulify all touches for roulette spin
			app.hudManager.interactionManager.DisableTouchesButButtons();
			
			//3. Do spin FX
			app.view.rouletteView.PlaySpinFX();
			SoundManager.instance.PlaySoundEffect(AudioNames.Play_WheelStartLoop.ToString());
			SoundManager.instance.PlaySoundEffect(AudioNames.Play_WheelLoop.ToString());
		}
		else
		{
			//1. Display the popup
			app.InGamePlayNotify("Out.Spins", null, new Action(() =>
			{
				app.hudManager.interactionManager.EnableAllTouches();
			}));
		}
	}

	/// <summary>
	/// Runs after the result effects; the spin button is re-enabled whether or not spins remain.
	/// </summary>
	void RouletteStoppedActions()
	{
		//1. Increase spins per session (this is for stats)
		app.model.RouletteModel.spinsPerSession++;

		isOutOfSpins(over =>
		{ 
			EnableRouletteButton();
		});
	}

	/// <summary>
	/// Cycles the multiplier 1, 2, ... up to max, then back to 1; with max 3 it goes 1→2→3→1. A
	/// value already above max also resets to 1.
	/// </summary>
	void ToggleSpinMultiplier()
	{
		RouletteModel rouletteModel = app.model.RouletteModel;

		if (rouletteModel.currentMultiplier >= rouletteModel.maxMultiplier)
		{
			app.model.RouletteModel.currentMultiplier = 1;
		}
		else
		{
			app.model.RouletteModel.currentMultiplier++;
		}
	}

	#endregion

	#region Roulette inner actions

	/// <summary>
	/// Checks if the player has spins left and lowers the multiplier to the spins available.
	/// </summary>
	void isOutOfSpins(Action<bool> isOver)
	{
		// Touches stay disabled after this method; the caller's follow-up path has to enable them
		// again.
		app.hudManager.interactionManager.DisableAllTouches();
		
		InventoryManager.instance.GetResource(DBData.UserResources.Spins, this.addAction<double>((spins) =>
		{
			// Syncs the model and HUD with the inventory before deciding.
			if (spins != app.model.RouletteModel.SpinsLeft)
			{
				app.model.RouletteModel.SpinsLeft = (int)spins;
				app.view.rouletteView.UpdateSpinsValueHUD();
			}
			
			bool isOverConfirmation = false;
			
			if (spins > 0)
			{
				//If the value of chosen spins is larger than the current ammount of spins
				if (spins < app.model.RouletteModel.currentMultiplier)
				{
					int oldMultiplier = app.model.RouletteModel.currentMultiplier;
					app.model.RouletteModel.currentMultiplier = (int) spins;
					//This changes the sprite to either x2.png or x3.png
					rouletteView.ChangeMultiplierFrom(oldMultiplier);
				}
				
				isOverConfirmation = false;
			}
			else
			{
				isOverConfirmation = true;
			}
			
			// The caller's decision runs before the local notification refresh.
			isOver(isOverConfirmation);
			RouletteUtils.SetLocalNotification();
		}), true);
	}

	/// <summary>
	/// Grants the reward of the resulting slice, then starts the deceleration.
	/// </summary>
	void RouletteWaitForDB(object result)
	{
		// result must be a SliceComponent; any other object makes this cast throw.
		SliceComponent _sliceComponent = (SliceComponent)result;
		string resultedSliceName = _sliceComponent.sliceData.sliceName;

		InventoryManager.instance.CheckSpinsEvent();

		// Generic spin quest progress counts the multiplier at once; the slice-specific progress
		// follows 2.75 s later with the multiplier current at that moment.
		app.controller.questController.EventProgress(QuestType.SpinAction, QuestSources.Any, "Any",
			app.model.RouletteModel.currentMultiplier);
		
		this.ExecuteDelayed(() =>
		{
			app.controller.questController.EventProgress(QuestType.SpinAction, QuestSources.Roulette, resultedSliceName,
				app.model.RouletteModel.currentMultiplier);
		}, 2.75f);
		
		// A name matching no case grants nothing and never calls DecelerateRoulette.
		if (resultedSliceName != null)
		{
			switch (resultedSliceName)
			{
				case "Gold1":
				case "Gold2":
				case "Gold3":
				case "Gold4":
				case "Gold5":
				case "Gold6":
					// Cash equals the slice value times the multiplier; a 500 slice at x3 grants
					// 1500.
					double _sliceValue = _sliceComponent.sliceData.sliceIntValue * app.model.RouletteModel.currentMultiplier;
					InventoryManager.instance.UpdateResourceWithSpins(DBData.UserResources.Cash, _sliceValue, app.model.RouletteModel.currentMultiplier, this.addAction<Dictionary<DBData.UserResources, double>>((userResources) =>
					{
						//Update Local Analytics
						Dictionary<string, double> analyticsInt = new Dictionary<string, double>();
						//Update Local Analytics
						Dictionary<string, double> analytics = new Dictionary<string, double>()
						{
							{ "EarnedCoinsOnIsland", _sliceValue }
						};
						// The integer analytics dictionary is sent empty; only the coin total goes
						// in the double dictionary.
						UserDB.SetAnalytics(analyticsInt, analytics, (userAnalytics) =>
						{
							app.model.UserModel.Analytics = userAnalytics;
						});
                       
						Firebase.Analytics.FirebaseAnalytics.LogEvent(Firebase.Analytics.FirebaseAnalytics.EventEarnVirtualCurrency,
							new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterVirtualCurrencyName, "Coins"),
							new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterValue, _sliceValue),
							new Firebase.Analytics.Parameter(Firebase.Analytics.FirebaseAnalytics.ParameterItemName, "Roulette"));
						string RESOURCE_EARN_EVENT = "Resource_Earn";
						Dictionary<string, string> analyticsString = new Dictionary<string, string>();
						analyticsString.Add("Resource", DBData.UserResources.Cash.ToString());
						analyticsString.Add("Resource_Value",_sliceValue.ToString());
						analyticsString.Add("Source","Roulette");
						AnalyticsPlugin.LogEvent(RESOURCE_EARN_EVENT, analyticsString);
						
						// The spin status is rechecked before the wheel is told to slow down.
						CheckSpinsStatus();
						DecelerateRoulette();
					}));
					break;
				// Removes multiplier spins from the inventory. At or past the splash, a multiplier
				// of 2 sets GAMEPLAY_ATTACK2 and any other value sets GAMEPLAY_ATTACK, before the
				// island is generated.
				case "Attack":
					InventoryManager.instance.RemoveResource(DBData.UserResources.Spins,
						app.model.RouletteModel.currentMultiplier, this.addAction<Dictionary<DBData.UserResources, double>>((usrResources) =>
						{
							if (app.gameStatus >= GameStatus.GAMEPLAY_SPLASH)
							{
								switch (app.model.RouletteModel.currentMultiplier)
								{
									default:
										app.gameStatus = GameStatus.GAMEPLAY_ATTACK;
										break;
									case 2:
										app.gameStatus = GameStatus.GAMEPLAY_ATTACK2;
										break;
								}
							}

							// The wheel only decelerates after the target island is ready.
							app.controller.IslandController.GenerateIslandToAttack(app.gameStatus, () =>
							{
								CheckSpinsStatus();
								DecelerateRoulette();
							});
						}));
					break;
				case "Steal":
					InventoryManager.instance.RemoveResource(DBData.UserResources.Spins,
						app.model.RouletteModel.currentMultiplier, this.addAction<Dictionary<DBData.UserResources, double>>((usrResources) =>
						{
							if (app.gameStatus >= GameStatus.GAMEPLAY_SPLASH)
							{
								switch (app.model.RouletteModel.currentMultiplier)
								{
									default:
										app.gameStatus = GameStatus.GAMEPLAY_STEAL;
										break;
									case 2:
										app.gameStatus = GameStatus.GAMEPLAY_STEAL2;
										break;
								}
							}

							app.controller.IslandController.GenerateIslandsToSteal(app.gameStatus, () =>
							{
								CheckSpinsStatus();
								DecelerateRoulette();
								
								this.ExecuteDelayed(() =>
								{
									// Steal quest progress is counted 3 s after the islands are
									// ready, with the multiplier current then.
									app.controller.questController.EventProgress(QuestType.StealAction, QuestSources.Any, "Any", 
										app.model.RouletteModel.currentMultiplier);
								}, 3);
							});
						}));
					break;
				case "MoreSpins":
					// Spins granted equal the config's Wheel_SpinsGained times the multiplier; 5
					// at x2 gives 10.
					_sliceValue = app.serverJsonManager.GetIntField("Wheel_SpinsGained") * app.model.RouletteModel.currentMultiplier;
					InventoryManager.instance.UpdateResourceWithSpins(DBData.UserResources.Spins, _sliceValue, app.model.RouletteModel.currentMultiplier, this.addAction<Dictionary<DBData.UserResources, double>>((userResources) =>
					{
						// Analytics
						string RESOURCE_EARN_EVENT = "Resource_Earn";
						Dictionary<string, string> analytics = new Dictionary<string, string>
						{
							{ "Resource", DBData.UserResources.Spins.ToString() },
							{ "Resource_Value", _sliceValue.ToString() },
							{ "Source", "Roulette" }
						};
						AnalyticsPlugin.LogEvent(RESOURCE_EARN_EVENT, analytics);
						// The spin recheck runs 7 s later, while deceleration starts at once.
						this.ExecuteDelayed(CheckSpinsStatus, 7);
						DecelerateRoulette();
					}));
					break;
				case "Shield":
					//We should see if the player is not capping
					InventoryManager.instance.GetResource(DBData.UserResources.Shields, this.addAction<double>((shields) =>
					{
						// Shields are capped at 3, and the grant starts at the multiplier value.
						_sliceValue = app.model.RouletteModel.currentMultiplier;
						
						if (shields < 3)
						{
							// Clips the grant to the room left: 2 shields at x3 grant 1.
							if (shields + _sliceValue > 3)
							{
								_sliceValue = 3 - shields;

								app.controller.questController.EventProgress(QuestType.EarnResource, 
									QuestSources.Shield, "Spin", 
									(int)_sliceValue);
								
								this.ExecuteDelayed(() =>
								{
									// The cast happens before the negation, so with 2 shields
									// (int)(2 - 3) * -1 gives 1, the same as the clipped grant.
									app.controller.questController.EventProgress(QuestType.EarnResource, 
										QuestSources.Any, "Shield", 
										(int)(shields - 3) * -1);
								}, 3);
							}
							
							//Analytics
							string RESOURCE_EARN_EVENT = "Resource_Earn";
							Dictionary<string,string> analytics = new Dictionary<string, string>();
							analytics.Add("Resource",DBData.UserResources.Shields.ToString());
							analytics.Add("Resource_Value",_sliceValue.ToString());
							analytics.Add("Source","Roulette");
							AnalyticsPlugin.LogEvent(RESOURCE_EARN_EVENT, analytics);

							// The clipped amount is passed both as the amount and as the spins
							// argument.
							InventoryManager.instance.UpdateResourceWithSpins(DBData.UserResources.Shields, _sliceValue, (int)_sliceValue, this.addAction<Dictionary<DBData.UserResources, double>>((userResources) =>
							{
								CheckSpinsStatus();
								DecelerateRoulette();
							}));
						}
						else
						{
							// At 3 shields or more nothing is granted; only the quest progress and
							// the deceleration run.
							this.ExecuteDelayed(() =>
							{
								app.controller.questController.EventProgress(QuestType.EarnResource, QuestSources.Shield, "Spin", 
									app.model.RouletteModel.currentMultiplier);
							}, 3);

							DecelerateRoulette();															
						}

						RouletteUtils.SetLocalNotification();
					}), true);
					break;
			}
		}

		// Logs a spend event for every result, whatever the slice granted. It reports the
		// multiplier as the spins spent and the slice object's name.
		InventoryManager.instance.GetResources((userResources) =>
		{
			//Analytics
			string RESOURCE_SPEND_EVENT = "Resource_Spend";
			Dictionary<string,string> analytics = new Dictionary<string, string>();
			analytics.Add("Purchases_Total",app.model.UserModel.Analytics.PurchasesTotal.ToString());
			analytics.Add("Wallet_Shields",userResources[DBData.UserResources.Shields].ToString());
			analytics.Add("Island_Progression",(IslandUtils.PlayerIslandCompletedPercentage()*100).ToString());

			analytics.Add("Resource",DBData.UserResources.Spins.ToString());
			analytics.Add("Resource_Value",app.model.RouletteModel.currentMultiplier.ToString());
			analytics.Add("Item","null");
			analytics.Add("Resource_Purchased","Roulette");
			analytics.Add("Resource_Purchased_Value",_sliceComponent.name);
			AnalyticsPlugin.LogEvent(RESOURCE_SPEND_EVENT, analytics);
		}, true);
	}

	/// <summary>
	/// spinBack only feeds the popup; the stored count comes from the inventory fetch.
	/// </summary>
	public void GiveSpinsBack(int spinBack)
	{
		// The popup shows at 0.75 s and the count updates at 1 s. The server charged only the
		// shields granted, so the count is read back from it: SpinsLeft may already hold its answer.
		this.ExecuteDelayed(app.view.rouletteView.ShowEarnSpinsFromRoulette, spinBack, 0.75f);
		this.ExecuteDelayed(() => InventoryManager.instance.GetResource(DBData.UserResources.Spins, (spins) => UpdateSpinsValue((int)spins)), 1f);
		this.ExecuteDelayed(app.view.rouletteView.UpdateSpinsValueHUD);
	}

	void DecelerateRoulette()
	{
		// Every grant path in RouletteWaitForDB ends here, so the wheel keeps spinning until the
		// inventory or island call answers.
		app.model.RouletteModel.rouletteReference.RouletteDecelerateCommand();
	}

	void RouletteResultNotification(UnityEngine.Object sliceComponentObject)
	{
		// The field is shared, so each result resets it to 1 before a Gold case may set it to 0.
		delayAnimation = 1;

		SliceComponent _sliceComponent = (SliceComponent)sliceComponentObject;
		string resultedSliceName = _sliceComponent.sliceData.sliceName;

		//Play roulette bell SFX
		app.view.rouletteView.PlayRouletteDecelerationSFX();

		//Select the most appropriate action upon wheel result
		switch (resultedSliceName)
		{
			case "Gold1":
				// With a multiplier above 1, the multiplier animation plays and the cash effect
				// waits 1 s; at x1 it plays at once.
				if (app.model.RouletteModel.currentMultiplier > 1)
				{
					app.view.rouletteView.ShowMultiplierAnimation(_sliceComponent);
				}
				else
				{
					delayAnimation = 0;
				}
					

				this.ExecuteDelayed(() =>
				{
					CashResult("EarnCoins_1", AudioNames.Play_WinCoinsSmall.ToString());
				}, delayAnimation);
				break;

			case "Gold2":
				if (app.model.RouletteModel.currentMultiplier > 1)
				{
					app.view.rouletteView.ShowMultiplierAnimation(_sliceComponent);
				}
				else
				{
					delayAnimation = 0;
				}

				this.ExecuteDelayed(() =>
				{
					CashResult("EarnCoins_2", AudioNames.Play_WinCoinsSmall.ToString());
				}, delayAnimation);
				break;

			case "Gold3":
				if (app.model.RouletteModel.currentMultiplier > 1)
				{
					app.view.rouletteView.ShowMultiplierAnimation(_sliceComponent);
				}
				else
				{
					delayAnimation = 0;
				}
				
				this.ExecuteDelayed(() =>
				{
					CashResult("EarnCoins_3", AudioNames.Play_WinCoinsSmall.ToString());
				}, delayAnimation);
				break;
            
			case "Gold4":
				if (app.model.RouletteModel.currentMultiplier > 1)
				{
					app.view.rouletteView.ShowMultiplierAnimation(_sliceComponent);
				}
				else
				{
					delayAnimation = 0;
				}
				
				this.ExecuteDelayed(() =>
				{
					CashResult("EarnCoins_4", AudioNames.Play_WinCoinsMedium.ToString());
				}, delayAnimation);

				this.ExecuteDelayed(() =>
				{
					// Gold4 and Gold5 add the pet's Celebrate2 animation at the same delay; Gold6
					// uses Celebrate.
					app.view.petView.SetPetAnimation("Celebrate2",0);
				}, delayAnimation);
				break;

			case "Gold5":
				if (app.model.RouletteModel.currentMultiplier > 1)
				{
					app.view.rouletteView.ShowMultiplierAnimation(_sliceComponent);
				}
				else
				{
					delayAnimation = 0;
				}
				
				this.ExecuteDelayed(() =>
				{
					CashResult("EarnCoins_5", AudioNames.Play_WinCoinsMedium.ToString());
				}, delayAnimation);

				this.ExecuteDelayed(() =>
				{
					app.view.petView.SetPetAnimation("Celebrate2",0);
				}, delayAnimation);
				break;
           
			case "Gold6":
				if (app.model.RouletteModel.currentMultiplier > 1)
				{
					app.view.rouletteView.ShowMultiplierAnimation(_sliceComponent);
				}
				else
				{
					delayAnimation = 0;
				}
				
				this.ExecuteDelayed(() =>
				{
					CashResult("EarnCoins_6", AudioNames.Play_WinCoinsBig.ToString());
				}, delayAnimation);

				this.ExecuteDelayed(() =>
				{
					app.view.petView.SetPetAnimation("Celebrate",0);
				}, delayAnimation);
				break;

			case "Attack":
				app.InGamePlayNotify("Attack.Result", _sliceComponent);

                PlayIconAnimation("attack");
                app.view.rouletteView.rouletteFX.PlayFX("EarnAttack");
                SoundManager.instance.PlaySoundEffect(AudioNames.Play_WinAttack.ToString());
                // Touches are left disabled here; attack and steal continue in their own result
                // flow.
                app.hudManager.interactionManager.DisableAllTouches();

                break;

            case "Steal":
                app.InGamePlayNotify("Steal.Result", _sliceComponent);

                PlayIconAnimation("steal");
                app.view.rouletteView.rouletteFX.PlayFX("EarnSteal");
                SoundManager.instance.PlaySoundEffect(AudioNames.Steal_Win.ToString());
				app.hudManager.interactionManager.DisableAllTouches();

				break;

			case "MoreSpins":
				app.InGamePlayNotify("MoreSpins.Result", _sliceComponent);
				SoundManager.instance.PlaySoundEffect(AudioNames.Play_WinSpins.ToString());
                // The fill uses the same formula as the grant in RouletteWaitForDB, so bar and
                // count match.
                app.view.rouletteView.FillSpins(app.serverJsonManager.GetIntField("Wheel_SpinsGained") * app.model.RouletteModel.currentMultiplier);
                this.ExecuteDelayed(() =>
				{
					app.hudManager.interactionManager.EnableAllTouches();
					// Called with no close action, so with spins left nothing more happens.
					CheckOutOfSpins();
				}, 4);

                break;

			case "Shield":
				app.InGamePlayNotify("Shield.Result", _sliceComponent);
                app.view.rouletteView.rouletteFX.PlayFX("EarnShield");
                SoundManager.instance.PlaySoundEffect(AudioNames.Play_WinShield.ToString());
                // The shield end effect runs when the icon's track completes.
                PlayIconAnimation("shield", null, app.view.rouletteView.PlayShieldEndEffect);

				break;
		}
	}

	void CashResult(string fx, string audio)
	{
		app.view.rouletteView.PlayFX(fx);
		SoundManager.instance.PlaySoundEffect(audio);
		// At or past the splash, touches come back and the spin check runs 1 s later; below the
		// splash, touches stay disabled.
		app.hudManager.upperHUDHandler.UpdateGold(0.55f);
		if (app.gameStatus >= GameStatus.GAMEPLAY_SPLASH)
		{
			this.ExecuteDelayed(() => 
			{
				app.hudManager.interactionManager.EnableAllTouches();
				CheckOutOfSpins();
			}, 1f);
		}
	}

	/// <summary>
	/// Checks if the player is out of spins and, if so, shows the out of spins popup
	/// </summary>
	public void CheckOutOfSpins(Action onClose = null)
	{
		// A count of 0 or less opens the out-of-spins popup, with onClose as its close action
		// (possibly null).
		InventoryManager.instance.GetResource((DBData.UserResources.Spins), (spins) =>
		{
			if (spins <= 0)
			{
				app.InGamePlayNotify("Out.Spins", null, onClose);
			}
			else if (onClose != null)
			{
				// With spins left the caller goes on at once, with the touches back as the popup's Close gives them.
				app.hudManager.interactionManager.EnableAllTouches();
				onClose();
			}
		}, true);
	}
	
	public void PlayIconAnimation(string animationName,SliceComponent targetSlice = null, Spine.AnimationState.TrackEntryDelegate complete = null)
	{
		// The Unity object test treats a destroyed slice like null, so the wheel's current slice
		// is used in both cases.
		if (!targetSlice)
		{
			app.view.rouletteView.PlaySpinIconAnimation(animationName, app.model.RouletteModel.rouletteReference.currentSliceComponent, complete);
		}
		else
		{
			app.view.rouletteView.PlaySpinIconAnimation(animationName, targetSlice, complete);
		}
	}

	void SubtractSpins()
	{
		// Takes the multiplier off the model count without checking it stays above zero.
		UpdateSpinsValue(app.model.RouletteModel.SpinsLeft - app.model.RouletteModel.currentMultiplier);
		app.view.rouletteView.UpdateSpinsValueHUD();
	}

	void AddSpins()
	{
		// Only redraws the HUD from the model; no count changes.
		app.view.rouletteView.UpdateSpinsValueHUD();
	}

	void DisableRouletteButton()
	{
		app.model.RouletteModel.spinRouletteButton.interactable = false;
	}

	void EnableRouletteButton(float enableDelayTimer = 0.5f)
	{
		// Each call starts its own routine; the button turns interactable only after the delay,
		// 0.5 s by default.
		if(CanEnableRoulette())
			StartCoroutine(EnableRouletteRoutine(enableDelayTimer));
	}

	IEnumerator EnableRouletteRoutine(float delay)
	{
		yield return new WaitForSeconds(delay);

		app.model.RouletteModel.spinRouletteButton.interactable = true;

		yield return null;
	}

	/// <summary>
	/// Loops once a second until its coroutines are stopped. Each tick computes the seconds elapsed
	/// against server time and redraws the countdown.
	/// </summary>
	IEnumerator Co_RouletteTimer()
	{
		bool spinsStatusCalled = false;
		
		while(true)
		{
			// The next line reads the result of this call from the model's secondsPassed.
			RouletteUtils.CalculateSecondsPassed(DateTime.UtcNow - app.model.RouletteModel.ServerTimeDifference);
			if(app.model.RouletteModel.secondsPassed >= 3600)
			{
				// The flag makes the status check run once per crossing of 3600 seconds. It clears
				// when the value drops below again, so the next crossing triggers again.
				if (!spinsStatusCalled)
				{
					spinsStatusCalled = true;
					CheckSpinsStatus();
					app.view.rouletteView.UpdateRouletteTimer((float)app.model.RouletteModel.secondsPassed);
				}
			}
			else
			{
				spinsStatusCalled = false;
			}
		
			app.view.rouletteView.UpdateRouletteTimer((float)app.model.RouletteModel.secondsPassed);
		    
			yield return new WaitForSeconds(1);
		}			
	}

	public void TryToUpgradeRoulette()
	{
		SoundManager.instance.PlaySoundEffect("Play_ButtonPressGeneric");
		// The upgrade button is disabled before the server call, and this method never re-enables
		// it.
		app.hudManager.upperHUDHandler.sliceUpgradeButton.interactable = false;

		UserDB.UpdateRouletteUpgradeNumber(DBData.UserResources.CRouletteUpgrade,
			(usrResources, playerStatus, rouletteInfo) =>
			{
				//Analytics
				string RESOURCE_SPEND_EVENT = "Resource_Spend";
				Dictionary<string,string> analytics = new Dictionary<string, string>();
				analytics.Add("Purchases_Total",app.model.UserModel.Analytics.PurchasesTotal.ToString());
				analytics.Add("Wallet_Shields",usrResources[DBData.UserResources.Shields].ToString());
				analytics.Add("Island_Progression",(IslandUtils.PlayerIslandCompletedPercentage()*100).ToString());

				analytics.Add("Resource",DBData.UserResources.CRouletteUpgrade.ToString());
				analytics.Add("Resource_Value","1");
				analytics.Add("Item","null");
				analytics.Add("Resource_Purchased","null");
				analytics.Add("Resource_Purchased_Value","null");
				AnalyticsPlugin.LogEvent(RESOURCE_SPEND_EVENT, analytics);
				
				SoundManager.instance.PlaySoundEffect("Play_UpgradeWheel");
				SoundManager.instance.TransitionAudioSnapshots("Generic Overlay", SoundManager.instance.shortSnapshotTransitionTime);
				
				Firebase.Analytics.FirebaseAnalytics.LogEvent("Powerup_Used_Upgrade");

				app.view.rewardVideoView.SetPause(true);
				app.InGamePlayNotify("hide.rewarded.video");
				// Replaces every local resource with the server's values before the new upgrade
				// level is stored and shown.
				InventoryManager.instance.UpdateAllLocalResources(usrResources);
				MVCApplication.instance.model.RouletteModel.rouletteUpgradeLevel = rouletteInfo.RouletteUpgradeNumber;
				Firebase.Analytics.FirebaseAnalytics.SetUserProperty("TotalWheelUpgrades", rouletteInfo.RouletteUpgradeNumber.ToString());

				// Animates the slice the model reports as next to upgrade, after the level has
				// been stored.
				app.view.rouletteView.RouletteUpgrade(app.model.RouletteModel.GetNextSliceToUpgrade());
				
				app.hudManager.screenNavigationHandler.rouletteHUDHandler.ToggleUpgradeButton(false);
			});
	}

	
	private void SaveRouletteData(SliceComponent slice)
	{
	}
	
	/// <summary>
	/// The body is empty, so calling it changes nothing.
	/// </summary>
	public void UnregisterInGameplayController(InGamePlayNotifiable inGamePlayController)
	{
	}
	#endregion
}
