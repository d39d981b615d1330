using System.Diagnostics.CodeAnalysis;
using Core.Helpers.SmartAssistant.Communication.Dto;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Core.Helpers.SmartAssistant.MessagesStorage
{
    /// <summary>
    /// A quick action offered under a stored message.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class CardActionRowDb
    {
        [PrimaryKey] [AutoIncrement] public int Id { get; set; }

        /// <summary>
        /// The message the action belongs to; InsertWithChildren sets it.
        /// </summary>
        [ForeignKey(typeof(MessageRowDb))] public int MessageId { get; set; }

        public string Text { get; set; }
        public ActionType Type { get; set; }
        public string ThumbnailUrl { get; set; }
    }
}
