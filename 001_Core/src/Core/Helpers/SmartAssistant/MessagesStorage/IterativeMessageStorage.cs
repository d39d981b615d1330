/*
 * Saves chat messages to SQLite as they arrive through the assistant's MessageReceived event, and
 * returns them to the UI newest first, 150 at a time. A single offset counts how many of the
 * newest stored rows the caller has already received or that have been added since. Reads, inserts
 * and clearing all hold the same one-slot semaphore, so the offset and the table always change
 * together. Each saved message is then announced again through MessageAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.Logging;
using Core.Helpers.SmartAssistant.Communication;
using Core.Helpers.SmartAssistant.Communication.Dto;
using Core.Helpers.Storage;

namespace Core.Helpers.SmartAssistant.MessagesStorage
{
    /// <summary>
    /// Класс реализует паттерн "итератор" для работы с коллекцией сообщений
    /// Класс также обрабатывает входящие сообщения из клиента SA
    /// и уведомляет UI о добавлении нового сообщения
    /// </summary>
    public class IterativeMessageStorage
    {
        private readonly ILogger _logger;
        private const int MessagesPortionCount = 150;
        private readonly MessagesDb _messagesDb;
        private readonly Communication.SmartAssistant _smartAssistant;

        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Count of newest rows already handed out plus rows inserted since, used as the skip count
        /// for the next read from the end.
        /// </summary>
        private int _offset;

        public IterativeMessageStorage(Communication.SmartAssistant smartAssistant, ISqLite sqLite, ILogger logger)
        {
            _messagesDb = new MessagesDb(sqLite);
            _smartAssistant = smartAssistant;
            _logger = logger;

            _smartAssistant.MessageReceived += OnMessageReceived;
        }

        /// <summary>
        /// Срабатывающий вызов, когда в БД добавилось новое сообщение
        /// </summary>
        public event EventHandler<Communication.Dto.Message>? MessageAdded;

        /// <summary>
        /// Освободить ресурсы хранилища
        /// </summary>
        public void Dispose()
        {
            _semaphoreSlim?.Dispose();
            _smartAssistant.MessageReceived -= OnMessageReceived;
            _messagesDb.Dispose();
        }

        /// <summary>
        /// Получить портиол сообщений из БД
        /// Каждый вызов acync метода возвращает новые сообщения, которые еще не были получены ранее.
        /// </summary>
        /// <returns>Массив из сообщений</returns>
        public async Task<IEnumerable<Communication.Dto.Message>> GetNextMessagesAsync()
        {
            try
            {
                await _semaphoreSlim.WaitAsync();

                // A result shorter than the portion size, including an empty one, means the oldest
                // message has been reached. After that, every call returns an empty list until
                // ClearAsync resets the offset.
                var messages = (await GetPortionFromEndAsync(_offset, MessagesPortionCount)).ToList();
                _offset += messages.Count;
                return messages;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Сбросить данные этого хранилища в базе данных
        /// </summary>
        public async Task ClearAsync()
        {
            try
            {
                await _semaphoreSlim.WaitAsync();
                await _messagesDb.ClearAsync();
                // Reset together with the table, so the next read starts again from the newest
                // message.
                _offset = 0;
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }

        private static Communication.Dto.Message ConvertMessageRowDbToMessage(MessageRowDb messageRowDb)
        {
            // Only author, text, attachments and quick actions are stored, so timestamp, user,
            // action and locale are absent when loaded. A saved photo comes back with its stored
            // bytes and the JpegBytes type.
            var message = new Communication.Dto.Message
            {
                Author = messageRowDb.Author,
                Text = messageRowDb.Text,
                Attachments =
                    messageRowDb.Attachments?.Select(a => new Communication.Dto.Attachment
                    {
                        Content = a.Content,
                        ContentType = a.Type
                    })
                        .ToList(),
                QuickActions =
                    messageRowDb.QuickActions
                        ?.Select(q => new CardAction {Text = q.Text, Type = q.Type, ThumbnailUrl = q.ThumbnailUrl})
                        .ToList()
            };
            return message;
        }

        private static MessageRowDb ConvertMessageToMessageRowDb(Communication.Dto.Message message)
        {
            var messageRowDb = new MessageRowDb
            {
                Author = message.Author, Text = message.Text,
                Attachments = message.Attachments
                    ?.Where(a => a.ContentType == AttachmentType.JpegBase64).Select(a => new AttachmentRowDb
                    {
                        Type = AttachmentType.JpegBytes,
                        Content = Convert.FromBase64String(a.Content.ToString())
                    }).ToList(),
                QuickActions = message.QuickActions?.Select(q =>
                    new CardActionRowDb {Text = q.Text, Type = q.Type, ThumbnailUrl = q.ThumbnailUrl}).ToList()
            };
            return messageRowDb;
        }

        private async Task<IEnumerable<Communication.Dto.Message>> GetPortionFromEndAsync(int offset, int count)
        {
            var messageRowDbs = await _messagesDb.GetPortionFromEndAsync(offset, count);
            return messageRowDbs.Select(ConvertMessageRowDbToMessage);
        }

        private async void OnMessageReceived(object sender, Communication.Dto.Message receivedMessage)
        {
            try
            {
                await _semaphoreSlim.WaitAsync();
                var newMessage = ConvertMessageToMessageRowDb(receivedMessage);
                await _messagesDb.AddMessageAsync(newMessage);
                // A new row shifts every older row one place from the end, so the offset moves
                // with it. Example: with 400 rows stored, the first read returns the newest 150
                // and the offset becomes 150. One new message raises it to 151, so the next read
                // skips that message plus the 150 already seen and returns the next 150.
                _offset++;
                // Listeners get the original message object, not the converted row.
                MessageAdded?.Invoke(this, receivedMessage);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "711f1628-b5d4-4d9b-b909-f86d597e2335", "Updating messages iterator position");
            }
            finally
            {
                _semaphoreSlim?.Release();
            }
        }
    }
}
