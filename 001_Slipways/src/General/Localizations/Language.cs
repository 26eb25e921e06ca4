/*
 * One selectable language: its ID, display label and optional regular and light font file names.
 */
namespace Slipways.General.Localizations {
    public class Language {
        public string ID    { get; set; }
        public string Label { get; set; }

        public string Font      { get; set; }
        public string FontLight { get; set; }
    }
}
