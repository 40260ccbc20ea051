namespace CALROREX.Database
{
    namespace MySQL
    {
        /// <summary>
        /// Aufzaehlung der Datenbankarten analog zur .not-Datei
        /// </summary>
        public enum eDatabaseTypes : uint
        {
            /// <summary>
            /// Unbekannte Datenbank
            /// </summary>
            UNKNOWN_DATABASE = 0,

            /// <summary>
            /// Erste gÅltiger Datenbanktyp
            /// </summary>
            FIRST_DATABASE_TYPE = 1,

            /// <summary>
            /// Faktura
            /// </summary>
            FAKTURA_DATABASE = 1,

            /// <summary>
            /// Fakturaelektro
            /// </summary>
            FAKTURA_ELEKTRO_DATABASE = 2,

            /// <summary>
            /// Fakturasanitaer
            /// </summary>
            FAKTURA_SANITAER_DATABASE = 4,

            /// <summary>
            /// Adresse
            /// </summary>
            ADDRESS_DATABASE = 8,

            /// <summary>
            /// Katalog
            /// </summary>
            KATALOG_DATABASE = 16,

            /// <summary>
            /// Projekt
            /// </summary>
            PROJEKT_DATABASE = 32,

            /// <summary>
            /// Disposition
            /// </summary>
            DISPO_DATABASE = 64,

            /// <summary>
            /// Programmeinstellungen
            /// </summary>
            PROGRAMM_DATABASE = 128,

            /// <summary>
            /// naka
            /// </summary>
            FAKTURA_NAKA_DATABASE = 256,

            /// <summary>
            /// Each type from Faktura on uses its own single bit, so a combination of types fits in
            /// one uint.
            /// </summary>
            FIBU_DATABASE = 512,

            AKQUISITION_DATABASE = 1024,

            BAUAD_DATABASE = 2048,

            BAUAD_ELEKTRO_DATABASE = 4096,

            /// <summary>
            /// NPK-Datenbank
            /// </summary>
            NPK_DATABASE = 8192,

            /// <summary>
            /// Highest bit used here is 16384 (bit 14).
            /// </summary>
            EKG_DATABASE = 16384,

            /// <summary>
            /// Letzter 
            /// </summary>
            LAST_DATABASE_TYPE = 16384
        }
    }
}
