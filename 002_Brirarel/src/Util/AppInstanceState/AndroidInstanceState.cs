/*
 * Exposes an Android Bundle through the shared instance-state interface. Guids are stored as their
 * string form and parsed back on read. Only ContainsKey tolerates a null bundle; every setter and
 * getter uses the bundle directly.
 */
using System;
using Android.OS;
using Core.Helpers.Util.AppInstanceState;

namespace Brirarel.Util.AppInstanceState
{
    class AndroidInstanceState : IInstanceState
    { 
        private readonly Bundle _androidBundle;

        public AndroidInstanceState(Bundle androidBundle)
        {
            _androidBundle = androidBundle;
        }

        public bool ContainsKey(string key)
        {
            return _androidBundle != null && _androidBundle.ContainsKey(key);
        }

        public void SetBoolean(string key, bool value)
        {
            _androidBundle.PutBoolean(key, value);
        }

        public void SetGuid(string key, Guid value)
        {
            _androidBundle.PutString(key, value.ToString());
        }

        public void SetString(string key, string value)
        {
            _androidBundle.PutString(key, value);
        }

        public bool GetBoolean(string key)
        {
            return _androidBundle.GetBoolean(key);
        }

        public Guid GetGuid(string key)
        {
            // Precondition: the key must hold a string written by SetGuid. An absent key reads as
            // null, and Guid.Parse then throws.
            return Guid.Parse(GetString(key));
        }

        public string GetString(string key)
        {
            return _androidBundle.GetString(key);
        }
    }
}
