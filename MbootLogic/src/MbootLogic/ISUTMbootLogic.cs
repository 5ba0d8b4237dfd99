using System;

namespace MbootLogic
{
    /// <summary>
    /// What SUT calls on the bootloader logic: connect, run actions and hooks, follow the file
    /// loading status, close.
    /// </summary>
    public interface ISUTMbootLogic
    {
        void Connect(byte[] loaderFile, string route, string loaderPath, string loaderAddress, string key, string resetCommand);
        void Close();
        void SendFile(byte[] file, string path, string key);
        void PreActionHook(string hookName, string path);
        void PostActionHook(string hookName, string path);
        string GetDevicePropertyAsString(int property);
        int GetDevicePropertyAsInteger(int property);
        object ExecuteAction(string action, byte[] file, string path, string key);
        bool FileLoading { get; }
        string FileLoadStatus { get; }
        uint FileStatusMax { get; }
        uint FileStatusNow { get; }
    }
}
