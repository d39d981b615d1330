/*
 * Immutable value that carries one attached server's URL, name and id, as rebuilt by
 * AttachedServersTable from a table row; the constructor fills all three get-only properties.
 */
using System;
using Android.Database.Sqlite;
using Brirarel.Storage;
using Server = Manager.Server;

namespace Brirarel.Migration
{
    /// <summary>
    /// использовать IServersStorage
    /// не использовать с версии 3.3, оставлено для совместимости
    /// </summary>
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public struct AttachedServerInfo
    {
        public string Url { get; }
        public string Name { get; }
        public Guid Id { get; }

        public AttachedServerInfo(string url, string name, Guid id)
        {
            Url = url;
            Name = name;
            Id = id;
        }
    }
}
