/// <summary>
/// A model that can be put back to its starting values; the six models implement it and nothing
/// calls it through the interface.
/// </summary>
public interface ResetableModel
{
    void ResetModel();
}
