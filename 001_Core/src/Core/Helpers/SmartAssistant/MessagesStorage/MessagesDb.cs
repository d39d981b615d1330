using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Core.Helpers.Storage;
using SQLiteNetExtensions.Extensions;

namespace Core.Helpers.SmartAssistant.MessagesStorage
{
    /// <summary>
    /// Класс отвечает за хранение сообщений в базе данных
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class MessagesDb : IDisposable
    {
        /// <summary>
        /// The connection is opened and the tables are created on first use, not in the
        /// constructor.
        /// </summary>
        private readonly Lazy<SQLite.SQLiteConnection> _databaseConnectionLazy;

        public MessagesDb(ISqLite lite)
        {
            _databaseConnectionLazy = new Lazy<SQLite.SQLiteConnection>(() =>
            {
                var sqLiteConnection = lite.GetSqLiteConnection();
                // Only tables that are missing are created, so existing history survives a
                // restart.
                sqLiteConnection.CreateTables<MessageRowDb, AttachmentRowDb, CardActionRowDb>();
                return sqLiteConnection;
            });
        }

        /// <summary>
        /// Закрыв все еще открытые соединения с базой данных
        /// </summary>
        public void Dispose()
        {
            // A connection that was never used is not opened just to close it.
            if (_databaseConnectionLazy.IsValueCreated)
            {
                _databaseConnectionLazy.Value.Dispose();
            }
        }

        /// <summary>
        /// Получает порцию сообщений из базы данных
        /// </summary>
        /// <param name="offset">Отступ в коллекции сообщений, с которого начинается порция</param>
        /// <param name="limit">Длина порции</param>
        public async Task<IEnumerable<MessageRowDb>> GetPortionFromEndAsync(int offset, int limit)
        {
            // Every call loads all messages with their children. Reverse puts the last rows first,
            // so offset 0 is the newest message, and Skip and Take only trim what is returned.
            return await Task.Run(() =>
                _databaseConnectionLazy.Value
                    .GetAllWithChildren<MessageRowDb>()
                    .AsEnumerable()
                    .Reverse()
                    .Skip(offset)
                    .Take(limit)
            );
        }

        /// <summary>
        /// Полностью чистит базу данных от сообщений
        /// </summary>
        public async Task ClearAsync()
        {
            await Task.Run(() =>
            {
                // DeleteAll clears one table only, so the attachment and action tables are cleared
                // as well.
                _databaseConnectionLazy.Value.DeleteAll<MessageRowDb>();
                _databaseConnectionLazy.Value.DeleteAll<AttachmentRowDb>();
                _databaseConnectionLazy.Value.DeleteAll<CardActionRowDb>();
            });
        }

        /// <summary>
        /// Добавляет сообщение в базу данных
        /// </summary>
        /// <param name="messageRowDb">Сообщение</param>
        public async Task AddMessageAsync(MessageRowDb messageRowDb)
        {
            await Task.Run(() => _databaseConnectionLazy.Value.InsertWithChildren(messageRowDb, recursive: true));
        }
    }
}
