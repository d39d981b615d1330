/*
 * Keeps the log of received push notifications as a process-wide singleton, saved to messages.bin
 * in the personal folder. The list is loaded once when the instance is created, and new messages
 * go to the front. Every add, remove or clear rewrites the whole file with BinaryFormatter. A
 * static lock guards both instance creation and every change, and readers get a copy through
 * Messages. Read and write errors are logged and swallowed, so the in-memory list still changes
 * when a save fails.
 */
using Core.Helpers.PushNotification;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using static Manager.AndroidApplicationManager;

namespace Brirarel.Models
{
    public class PushLogModel
    {
        private static PushLogModel _instance;
        /// <summary>
        /// Static and shared by Instance and the instance methods. Monitor locks are reentrant, so
        /// LoadMessages can lock this inside the constructor, which runs under Instance's lock,
        /// without deadlocking.
        /// </summary>
        private static readonly object LockObj = new object();
        private readonly List<INotificationMessage> _messages;

        private PushLogModel()
        {
            _messages = new List<INotificationMessage>();
            LoadMessages();
        }

        public static PushLogModel Instance
        {
            get
            {
                lock (LockObj)
                {
                    // Created lazily on first access and reused on every access after that.
                    return _instance ?? (_instance = new PushLogModel());
                }
            }
        }

        /// <summary>
        /// Returns a new list on each read, so callers can iterate or change it without affecting
        /// the stored log.
        /// </summary>
        public List<INotificationMessage> Messages => _messages.ToList();

        public static object Deserialize()
        {
            try
            {
                string pathPart = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string filePart = "messages.bin";
                string filePath = Path.Combine(pathPart, filePart);

                if (File.Exists(filePath))
                {
                    using (Stream fileStream = File.Open(filePath, FileMode.Open))
                    {
                        BinaryFormatter binFormatter = new BinaryFormatter();
                        return binFormatter.Deserialize(fileStream);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.LogError(exception, "db8edf3d-a827-453e-9ae2-c8a4db752faa", "Функция десериализации объекта", false);
            }
            // Reached when the file is missing or reading failed. ReadLogMessages turns this
            // object into null.
            return new object();
        }

        public static INotificationMessage[] ReadLogMessages()
        {
            // A stored object that is not an INotificationMessage array also gives null.
            return Deserialize() as INotificationMessage[];
        }

        public void LoadMessages()
        {
            lock (LockObj)
            {
                // Cleared first, so a missing or unreadable file leaves an empty log rather than
                // stale entries.
                _messages.Clear();
                INotificationMessage[] messages = ReadLogMessages();

                if (messages == null)
                {
                    return;
                }

                _messages.AddRange(messages);
            }
        }

        public void AddMessage(INotificationMessage message)
        {
            lock (LockObj)
            {
                // Inserting at index 0 keeps the newest message first.
                _messages.Insert(0, message);
                SaveMessages();
            }
        }

        public void RemoveMessage(int position)
        {
            lock (LockObj)
            {
                // A position outside the list throws from RemoveAt before anything is saved.
                _messages.RemoveAt(position);
                SaveMessages();
            }
        }

        public void Clear()
        {
            lock (LockObj)
            {
                _messages.Clear();
                SaveMessages();
            }
        }

        /// <summary>
        /// Writes without taking LockObj. The locked mutators reach this through SaveMessages.
        /// </summary>
        public void SaveLogMessages(INotificationMessage[] messages)
        {
            Serialize(messages);
        }

        private static void Serialize(object serializeObj)
        {
            try
            {
                string pathPart = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string filePart = "messages.bin";

                // FileMode.Create truncates an existing file, so each save replaces the whole log.
                using (FileStream fileStream = new FileStream(Path.Combine(pathPart, filePart), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    BinaryFormatter binFormatter = new BinaryFormatter();
                    binFormatter.Serialize(fileStream, serializeObj);
                }
            }
            catch (Exception exception)
            {
                Log.LogError(exception, "fcd66309-bbbb-47d4-bca9-9d72c918a6fc", "Ошибка сериализации объекта", false);
            }
        }

        private void SaveMessages()
        {
            // Saves a snapshot taken through Messages while the caller still holds the lock.
            SaveLogMessages(Messages.ToArray());
        }
    }
}
