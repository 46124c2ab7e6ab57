using System;
using UnityEngine;

/// <summary>
/// Spin refill over time. Every secondsToFillSpin seconds a wave of spinsPerWave spins is earned
/// while the spins are below rouletteMaxSpins. nextWaveCompletionDate is when the running wave
/// ends, and the year 1970 marks that no wave runs (spins full), as CheckSpinsStatus reads it.
/// secondsToFillSpin is the wave length set on the scene's RouletteModel; the controller's hourly
/// check (secondsPassed >= 3600) expects it to be 3600.
/// </summary>
public static class RouletteUtils
{
	public static MVCApplication app;

	// 1 is the keys notification (TreasuresUtils) and 2 the immunity one (InventoryManager).
	private const int spinsNotificationId = 3;

	/// <summary>
	/// Schedules "spins full" for when the waves still needed have landed, or cancels it when the
	/// spins are already full. Example: 38 of 50 spins at 6 per wave needs 2 waves, so with the
	/// running wave ending in 600 s and waves of 3600 s it fires in 600 + 3600 = 4200 s.
	/// </summary>
	public static void SetLocalNotification()
	{
		RouletteModel model = app.model.RouletteModel;
		var title = Localization.Instance.GetText("SpinsTitleNotification");
		var text = Localization.Instance.GetText("SpinsTextNotification");

		if (model.SpinsLeft >= model.rouletteMaxSpins) {
			LocalNotificationPlugin.CancelNotification(spinsNotificationId, text);
		} else {
			int wavesNeeded = Mathf.CeilToInt((model.rouletteMaxSpins - model.SpinsLeft) / (float)model.spinsPerWave);
			DateTime serverNow = DateTime.UtcNow - model.ServerTimeDifference;
			var seconds = (int)((model.nextWaveCompletionDate - serverNow).TotalSeconds + (wavesNeeded - 1) * model.secondsToFillSpin);
			if (seconds > 0) {
				LocalNotificationPlugin.SetupNotification(spinsNotificationId, seconds, title, text);
			}
		}
	}

	/// <summary>
	/// Works out the waves ended by serverNow and has the controller send their spins and the new
	/// wave end to the server ("send.spins.to.server"). The spins stop at the maximum, and a full
	/// count stops the waves. Example: 40 of 50 spins, a wave of 6 per 3600 s that ended 4000 s ago
	/// gives 2 waves, 12 spins capped to 10, and no wave runs after. Below the maximum with no wave
	/// running, a wave starts at serverNow and 0 spins are sent with it.
	/// </summary>
	public static void CalculateWavesPassed(DateTime serverNow)
	{
		RouletteModel model = app.model.RouletteModel;
		DateTime nextWave = model.nextWaveCompletionDate;
		int spinsToAdd = 0;

		if (model.SpinsLeft >= model.rouletteMaxSpins)
		{
			nextWave = new DateTime(1970, 1, 1);
		}
		else if (nextWave.Year == 1970)
		{
			nextWave = serverNow.AddSeconds(model.secondsToFillSpin);
		}
		else if (serverNow >= nextWave)
		{
			int wavesPassed = 1 + (int)((serverNow - nextWave).TotalSeconds / model.secondsToFillSpin);
			spinsToAdd = Mathf.Min(wavesPassed * model.spinsPerWave, model.rouletteMaxSpins - model.SpinsLeft);
			nextWave = model.SpinsLeft + spinsToAdd >= model.rouletteMaxSpins ? new DateTime(1970, 1, 1) : nextWave.AddSeconds(wavesPassed * model.secondsToFillSpin);
		}

		// Nothing is sent while the running wave has not ended, or when full with no wave running.
		if (spinsToAdd > 0 || nextWave != model.nextWaveCompletionDate)
		{
			model.nextWaveCompletionDate = nextWave;
			app.InGamePlayNotify("send.spins.to.server", null, spinsToAdd);
		}
	}

	/// <summary>
	/// secondsPassed counts up through the running wave and reaches secondsToFillSpin when it ends;
	/// the controller refreshes the spins once it crosses 3600 (an hour). timeToCompleteWave is
	/// what is left of the wave. Example: a wave of 3600 s ending in 600 s gives 3000 passed.
	/// </summary>
	public static void CalculateSecondsPassed(DateTime serverNow)
	{
		RouletteModel model = app.model.RouletteModel;
		model.timeToCompleteWave = (model.nextWaveCompletionDate - serverNow).TotalSeconds;
		model.secondsPassed = model.secondsToFillSpin - model.timeToCompleteWave;
	}
}
