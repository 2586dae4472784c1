/*
 * Maps one DefibrillatorLocationDescriptions row, shaped like a note row: language, text in Note,
 * and the owning defibrillator's DefibrillatorId. FromDto leaves DefibrillatorId and Id untouched.
 */
using SQLite;
using LANROLIA.MobileClient.Generated;

namespace LANROLIA.MobileClient.Database
{
    [TableAttribute("DefibrillatorLocationDescriptions")]
    public class DBDefibrillatorPositionDescriptionEntry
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
