/// <summary>
/// The data of one wheel slice. sliceName identifies it ("Gold1"…"Gold6", "MoreSpins", "Attack",
/// "Steal", "Shield"); sliceIntValue and sliceTextValue are its reward as a number and as shown on
/// the slice; sliceChance is its weight in the spin's draw; sliceAngles is where it sits on the
/// wheel, filled by Roulette.InitiateRoulette.
/// </summary>
[System.Serializable]
public class SliceData
{
    public string sliceName = string.Empty;
    public int sliceIntValue;
    public string sliceTextValue = string.Empty;
    public int sliceChance;
    public SliceAngles sliceAngles;
}
