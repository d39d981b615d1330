/*
 * Table row for one chat message, with attachments and quick actions kept as child rows that
 * SQLite-Net Extensions inserts, loads and deletes together with the message.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Core.Helpers.SmartAssistant.Communication;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Core.Helpers.SmartAssistant.MessagesStorage
{
    [ExcludeFromCodeCoverage]
    internal class MessageRowDb
    {
        [PrimaryKey] [AutoIncrement] public int Id { get; set; }
        public MessageAuthor Author { get; set; }
        public string Text { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<AttachmentRowDb> Attachments { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public List<CardActionRowDb> QuickActions { get; set; }
    }
}
