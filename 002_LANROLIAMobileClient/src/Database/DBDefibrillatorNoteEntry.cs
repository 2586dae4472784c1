/*
 * Maps one row of the DefibrillatorNotes table: a note text in one language for the defibrillator
 * whose server id is DefibrillatorId, with a local auto-increment Id. FromDto copies only language
 * and text.
 */
using SQLite;
using LANROLIA.Common.Framework.AEDDB;
using LANROLIA.Common.PositionUtils;
using LANROLIA.MobileClient.Generated;

namespace LANROLIA.MobileClient.Database
{
    [TableAttribute("DefibrillatorNotes")]
    public class DBDefibrillatorNoteEntry
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int DefibrillatorId { get; set; }
        public string Language { get; set; }
        public string Note { get; set; }

        public void FromDto(LanguageTextProxy textProxy)
        {
            this.Language = textProxy.Language;
            this.Note = textProxy.Text;
        }
    }
}
