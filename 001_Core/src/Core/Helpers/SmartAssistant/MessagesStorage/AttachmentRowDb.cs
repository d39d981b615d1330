using System.Diagnostics.CodeAnalysis;
using Core.Helpers.SmartAssistant.Communication.Dto;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Core.Helpers.SmartAssistant.MessagesStorage
{
    /// <summary>
    /// An attachment kept with a stored message; only JPEG pictures are kept, as their bytes.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class AttachmentRowDb
    {
        [PrimaryKey] [AutoIncrement] public int Id { get; set; }

        /// <summary>
        /// The message the attachment belongs to; InsertWithChildren sets it.
        /// </summary>
        [ForeignKey(typeof(MessageRowDb))] public int MessageId { get; set; }

        public byte[] Content { get; set; }
        public AttachmentType Type { get; set; }
    }
}
