/*
 * Minimal shape of a stored setting: a string key paired with a string value.
 */
namespace ZenviRio.Interfaces
{
    public interface ISettingEntry
    {
        string Key { get; set; }
        string Value { get; set; }
    }
}
