using System;

namespace Core.Helpers.Util.AppInstanceState
{
    /// <summary>
    /// Key-value store the platform keeps across the app process being killed and recreated; it
    /// is handed out on save and again, with the saved values, on restart.
    /// </summary>
    public interface IInstanceState
    {
        bool ContainsKey(string key);

        void SetBoolean(string key, bool value);

        bool GetBoolean(string key);

        void SetGuid(string key, Guid value);

        Guid GetGuid(string key);

        void SetString(string key, string value);

        string GetString(string key);
    }
}
