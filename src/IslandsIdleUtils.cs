using System;

/// <summary>
/// Idle income from the workers hired on the completed islands. The config rates
/// (Idle_InitialWorkerRate, Idle_IncreaseWorkerRate) are read as coins per second: the bank timer
/// takes GetTotalGoldGeneratedPerSecond as its rate as it is ("4 per second over 0.3 seconds gives
/// 1.2, which adds 1", one tick per coin), and the HUD's daily texts are that rate times 86400.
/// </summary>
public static class IslandsIdleUtils
{
	public static MVCApplication app;

	private const double secondsPerDay = 86400;

	public static double GetTotalGoldGeneratedPerSecond()
	{
		double total = 0;
		for (int i = 0; i < app.model.IslandsIdleModel.WorkersPerIslands.Count; i++)
		{
			total += GetGoldGeneratedPerSecond(i);
		}
		return total;
	}

	public static double GetTotalGoldGeneratedPerDay()
	{
		return GetTotalGoldGeneratedPerSecond() * secondsPerDay;
	}

	/// <summary>
	/// The daily income of the one island shown on the map page.
	/// </summary>
	public static double GetTotalGoldGeneratedPerDayWithIsland(int islandPage)
	{
		return GetGoldGeneratedPerSecond(islandPage) * secondsPerDay;
	}

	/// <summary>
	/// Income from LastInteraction up to the server's CurrentDate, read with it from the workers
	/// bank. The caller caps the bank at its wallet size.
	/// </summary>
	public static double TotalGoldGeneratedSinceLastInteraction(DateTime last)
	{
		return GetTotalGoldGeneratedPerSecond() * (app.model.IslandsIdleModel.CurrentDate - last).TotalSeconds;
	}

	/// <summary>
	/// Rates are the island's total at each worker count, as GetWorkerPrice charges the step from
	/// the previous one: with n workers on island i the rate is Initial[n-1] + Increase[n-1] * i.
	/// Example: initial rates 10, 30; increases 2, 5; island 1 with 2 workers gives 30 + 5 = 35.
	/// An island with no workers earns 0.
	/// </summary>
	private static double GetGoldGeneratedPerSecond(int islandNumber)
	{
		IslandsIdleModel model = app.model.IslandsIdleModel;
		if (model.WorkersPerIslands[islandNumber] == 0)
		{
			return 0;
		}

		int lastWorker = model.WorkersPerIslands[islandNumber] - 1;
		return model.InitialWorkerRates[lastWorker] + model.IncreaseWorkerRates[lastWorker] * islandNumber;
	}
}
