/*
 * A migration item carrying a message and its type, both fixed once built; the copy constructor
 * keeps the source's Id, so a copy refers to the same item.
 */
namespace Torritix.QuickConnect.Migration {
    public class TextMigrationItem : MigrationItem {
        #region Public Properties

        public string Message { get; private set; }
        public MigrationMessageType MessageType { get; private set; }

        #endregion

        #region Constructor

        public TextMigrationItem(string message, MigrationMessageType messageType) {
            Message = message;
            MessageType = messageType;
        }

        public TextMigrationItem(TextMigrationItem from) : base(from) {
            Message = from.Message;
            MessageType = from.MessageType;
        }

        #endregion
    }
}
