/*
 * One name/value pair, as filled by InitSettings.InitDriveSettings.
 */
namespace EvlaTor
{
    public class Settings
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
