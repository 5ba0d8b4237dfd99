/*
 * Declares lookups for a nested script object or a bool, int or string value by property name.
 */
namespace Welvovia.RemoteHMI
{
    public interface IScriptObject
    {
        IScriptObject GetObject(string property);
        bool GetBoolProperty(string property);
        int GetIntProperty(string property);
        string GetStringProperty(string property);
    }
}
