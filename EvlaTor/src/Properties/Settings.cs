namespace EvlaTor.Properties
{
    /// <summary>
    /// The project's settings class. The settings themselves are held in InitSettings, so it holds
    /// none.
    /// </summary>
    internal sealed class Settings
    {
    }
}
