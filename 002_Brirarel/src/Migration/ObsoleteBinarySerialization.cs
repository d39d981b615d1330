/*
 * Loads and stores the server list in a file named servers.bin in the personal folder, using
 * BinaryFormatter in both directions. When BinaryFormatter cannot read the file, Deserialize falls
 * back to GetServersFromFile. That method scans the raw bytes for each occurrence of a fixed start
 * pattern and rebuilds servers from fields that each follow a one-byte length. ReadOldServers then
 * drops null servers and null views. Failures are logged and end in empty results rather than
 * exceptions. _haveLogin is static state that GetServersFromFile and IsEndOfData share while
 * scanning one record.
 */
using Manager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using File = System.IO.File;
using FileAccess = System.IO.FileAccess;
using FileMode = System.IO.FileMode;
using FileShare = System.IO.FileShare;
using FileStream = System.IO.FileStream;
using Path = System.IO.Path;
using Server = Manager.Server;
using Stream = System.IO.Stream;

namespace Brirarel.Migration
{
    /// <summary>
    /// использовать IServersStorage
    /// не использовать с версии 3.3, оставлено для совместимости
    /// </summary>
    [Obsolete("не использовать с версии 3.3, оставлено для совместимости")]
    public static class ObsoleteBinarySerialization
    {
        #region Private Fields

        /// <summary>
        /// Marks where each record's address field starts in the fallback scan.
        /// </summary>
        private static readonly byte[] AddresStartPatern = { 0x68, 0x74, 0x74, 0x70 };
        /// <summary>
        /// Reset to true for each record; IsEndOfData clears it to make the scan skip the user name
        /// field.
        /// </summary>
        private static bool _haveLogin = true;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Returns whatever BinaryFormatter reads, the fallback scan's list when that throws, or a
        /// bare object when the file is missing or both attempts fail. ReadOldServers turns the
        /// bare object into an empty list.
        /// </summary>
        public static object Deserialize()
        {
            var deviceFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filename = "servers.bin"; // Путь к файлу
            var devicePath = Path.Combine(deviceFolder, filename);

            // подключение потока для чтения
            try
            {
                if (File.Exists(devicePath))
                {
                    using (var inputStream = File.Open(devicePath, FileMode.Open))
                    {
                        // создаем бинарный сериализатор
                        var converter = new BinaryFormatter();
                        var result = converter.Deserialize(inputStream); // десериализация
                        return result;
                    }
                }
            }
            catch (Exception)
            {
                try
                {
                    return GetServersFromFile(devicePath);
                }
                catch (Exception e)
                {
                    AndroidApplicationManager.Log.LogError(
                        e,
                        "dsaasdas-hgghg-trtrtr-tr-rtrwew",
                        "Error while trying to parse server config");
                    return new object();
                }
            }

            return new object();
        }

        public static List<Server> ReadOldServers()
        {
            try
            {
                // The as cast gives null for anything that is not a List<Server>, and that null is
                // replaced by an empty list before cleaning.
                return ClearInvalidServer(Deserialize() as List<Server> ?? new List<Server>());
            }
            catch (Exception e)
            {
                AndroidApplicationManager.Log.LogError(
                    e,
                    "2862a328-202a-4f7f-93b0-f5373e924e9a",
                    "Couldn't to read the servers list from local config",
                    true);
                return new List<Server>();
            }
        }

        /// <summary>
        /// Overwrites the file through Serialize; a failure there is only logged, and Save returns
        /// normally either way.
        /// </summary>
        public static void Save(List<Server> servers)
        {
            Serialize(servers);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Compares the pattern byte by byte at the offset; callers keep offset plus pattern length
        /// inside the source.
        /// </summary>
        private static bool PatternExists(byte[] arraySource, int arrayOffset, byte[] arrayPattern)
        {
            for (int i = 0; i < arrayPattern.Length; i++)
            {
                if (arraySource[arrayOffset + i] != arrayPattern[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first index j from startIndex to startIndex + count - pattern length where
        /// the pattern matches, else -1. For a 20-byte source, startIndex 5 and count 15 with a
        /// 4-byte pattern, j runs from 5 to 16, so the last byte the pattern can cover is index 19.
        /// </summary>
        private static int FindArray(byte[] arraySource, byte[] arrayPattern, int startIndex, int count)
        {
            if (arraySource == null)
            {
                throw new ArgumentNullException(nameof(arraySource));
            }

            if (arrayPattern == null)
            {
                throw new ArgumentNullException(nameof(arrayPattern));
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            if ((startIndex < 0) || (startIndex > arraySource.Length))
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex));
            }

            if (count < arrayPattern.Length)
            {
                return -1;
            }

            for (int i = count + startIndex - arrayPattern.Length, j = startIndex; j <= i; j++)
            {
                if (PatternExists(arraySource, j, arrayPattern))
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// Each match of the start pattern begins one server, and the byte just before each field
        /// gives that field's length. If the pattern is found at index 10 and byte 9 holds 25, the
        /// address is bytes 10 to 34. IsEndOfData then moves the offset past the field, so the next
        /// field's length again sits at offset - 1. Each new search starts where the previous
        /// record left the offset.
        /// </summary>
        private static List<Server> GetServersFromFile(string path)
        {
            var result = new List<Server>();
            var offSet = 0;

            var oldByteArray = File.ReadAllBytes(path);
            int len;

            while ((len = FindArray(oldByteArray, AddresStartPatern, offSet, oldByteArray.Length - offSet)) != -1)
            {
                var server = new Server
                {
                    IsActive = true,
                    IsDemo = false,
                    FindServ = Guid.NewGuid(),
                    Stat = ServerStat.Off,
                    EnablePushNotification = null
                };
                _haveLogin = true;

                offSet = len;

                // The length is a single byte, so a field holds at most 255 bytes.
                var l1 = oldByteArray[offSet - 1];
                server.Address = Encoding.UTF8.GetString(oldByteArray, offSet, l1);

                if (server.Address.Contains("demo.brirarel.com"))
                {
                    server.IsDemo = true;
                }

                // A true result means IsEndOfData has already added this partly filled server, and
                // the loop goes on to the next match.
                if (IsEndOfData(oldByteArray, ref offSet, l1, result, server))
                {
                    continue;
                }

                var l2 = oldByteArray[offSet - 1];
                server.ServerName = Encoding.UTF8.GetString(oldByteArray, offSet, l2);


                if (IsEndOfData(oldByteArray, ref offSet, l2, result, server))
                {
                    continue;
                }

                // When the previous IsEndOfData call cleared _haveLogin, the user name field is
                // skipped and UserName stays unset.
                if (_haveLogin)
                {
                    var l = oldByteArray[offSet - 1];
                    server.UserName = Encoding.UTF8.GetString(oldByteArray, offSet, l);
                    if (IsEndOfData(oldByteArray, ref offSet, l, result, server))
                    {
                        continue;
                    }
                }

                var l3 = oldByteArray[offSet - 1];
                server.Password = Encoding.UTF8.GetString(oldByteArray, offSet, l3);

                // The password ends a full record; the offset moves past it and six more bytes
                // before the server is added.
                offSet += l3 + 6;
                result.Add(server);
            }

            return result;
        }

        /// <summary>
        /// Moves currentPos past a field of length len and reports whether the record ends there. A
        /// zero length just moves one byte on. Otherwise, with currentPos 100 and len 10: a byte
        /// other than 9 at 110 gives 116 and false. A 9 there with no 37 at 116 adds the server and
        /// gives 116 and true. A 9 followed by 37 at 116 clears _haveLogin and gives 121 and false.
        /// </summary>
        private static bool IsEndOfData(byte[] byteArray, ref int currentPos, int len, List<Server> serverList, Server server)
        {
            if (len == 0)
            {
                currentPos += 1;
                return false;
            }

            if (byteArray[currentPos + len] == 9)
            {
                if (byteArray[currentPos + len + 6] != 37)
                {
                    serverList.Add(server);
                    currentPos += len + 6;
                    return true;
                }
                else
                {
                    _haveLogin = false;
                    currentPos += 5;
                }
            }

            currentPos += len + 6;
            return false;
        }

        /// <summary>
        /// Returns a new list without null servers, treats a null or empty input as empty, and
        /// normalises each server's Views through ClearInvalidViews.
        /// </summary>
        private static List<Server> ClearInvalidServer(List<Server> deserializedServers)
        {
            if (deserializedServers == null || !(deserializedServers.Count > 0))
            {
                deserializedServers = new List<Server>();
            }

            var resultList = deserializedServers.Where(s => s != null).ToList();

            foreach (var server in resultList)
            {
                ClearInvalidViews(server);
            }

            return resultList;
        }

        /// <summary>
        /// Replaces a null or empty Views with a new empty list, and otherwise with a copy that has
        /// the null views removed.
        /// </summary>
        private static void ClearInvalidViews(Server deserializedServer)
        {
            if (deserializedServer.Views == null || !(deserializedServer.Views.Count > 0))
            {
                deserializedServer.Views = new List<UserView>();
            }
            else
            {
                deserializedServer.Views = deserializedServer.Views.Where(v => v != null).ToList();
            }
        }

        private static void Serialize(object serializeObj)
        {
            // serializeObj - наш сериализуемый объект
            try
            {
                // FileMode.Create below replaces any existing file; an exception anywhere in this
                // block is logged and swallowed.
                var deviceFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                var filename = "servers.bin"; // Путь к файлу

                // подключение потока для записи!!
                using (var fs = new FileStream(Path.Combine(deviceFolder, filename), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    var converter = new BinaryFormatter();
                    converter.Serialize(fs, serializeObj);  // cериализация!!
                }
            }
            catch (Exception e)
            {
                AndroidApplicationManager.Log.LogError(
                    e,
                    "fcd66309-905a-47d4-bca9-9d72c918a6fc",
                    "Ошибка сериализации объекта");
            }
        }

        #endregion Private Methods
    }
}
