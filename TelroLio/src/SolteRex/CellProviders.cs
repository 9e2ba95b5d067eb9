using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;

namespace SolteRex {
    public class CellProvider {
        public CellProvider() { }
        public CellProvider(TupleList<string, string> locNames, string nameEng, string nameRus, string nameUkr, string ussdSelfNumber, string ussdBalance, DateTime creationDateTime) {
            LocalizedNames = locNames;
            NameEng = nameEng;
            NameRus = nameRus;
            NameUkr = nameUkr;
            UssdSelfNumber = ussdSelfNumber;
            Ussd = ussdBalance;
            CreationDateTime = creationDateTime;
        }
        // The operators window (window.providers) and CellProviderTypes build providers this way.
        public CellProvider(int id, string name, string iconFile, string ussd, string login, string pass, string apn, string ussdSelfNumber) {
            Id = id;
            Name = name;
            NameLocalized = name;
            IconFile = iconFile;
            Ussd = ussd;
            Login = login;
            Pass = pass;
            Apn = apn;
            UssdSelfNumber = ussdSelfNumber;
        }
        public override string ToString() {
            // Seven comma-separated fields in the same order Init reads them back. A comma inside
            // any name or code shifts the fields and makes Init reject the line.
            return $"{NameLocalized},{NameEng},{NameRus},{NameUkr},{UssdSelfNumber},{Ussd},{CreationDateTime}";
        }
        /// <summary>
        /// Returns false on a null or empty line and on any field count other than seven, leaving
        /// the object untouched. A malformed date in the seventh field throws from DateTime.Parse
        /// instead of returning false.
        /// </summary>
        public bool Init(string str) {
            if (string.IsNullOrEmpty(str))
                return false;
            var arr = str.Split(',');
            // An exact count is required, so a line with an extra comma in a name is skipped
            // rather than read with shifted columns.
            if(arr.Length != 7)
                return false;
            NameLocalized = arr[0];
            NameEng = arr[1];
            NameRus = arr[2];
            NameUkr = arr[3];
            UssdSelfNumber = arr[4];
            Ussd = arr[5];
            // Parsed with the current culture, matching the culture ToString used when the file
            // was written. A file written under another culture may fail here.
            CreationDateTime = DateTime.Parse(arr[6]);
            return true;
        }
        public TupleList<string, string> LocalizedNames { get; set; } = new TupleList<string, string>() { { @"ANDROID_DEVICE_LANG_UA", "" }
                                                                                                         , { @"ANDROID_DEVICE_LANG_EN", "" }
                                                                                                         , { @"ANDROID_DEVICE_LANG_RU", "" }};
        public string NameLocalized { get; set; }
        public string NameEng { get; set; }  // provider name
        public string NameRus { get; set; }
        public string NameUkr { get; set; }

        // ussd* (Unstructured Supplementary Service Data) - Service code GSM is *,#* or **,#*
        // in implementation phase I have eady situation with terminology. Let's make it be: Self Number - to call own SIM card number, and Ussd
        public string UssdSelfNumber { get; set; }  // let's get call/receive number request ussd-command

        /// <summary>
        /// Ussd command for Balance request
        /// </summary>
        public string Ussd { get; set; }

        public DateTime CreationDateTime { get; set; } = DateTime.Now;

        // Shown and edited in the operators window; the Providers.txt line keeps only the names and USSD codes.
        public int Id { get; set; }
        public string Name { get; set; }
        public string IconFile { get; set; }
        public string Login { get; set; }
        public string Pass { get; set; }
        public string Apn { get; set; }
    }

    public class ThisAppCellProviders {
        /// <summary>
        /// Because saving timestamp (CreationDateTime) to app local storage, it's confused to delete/update SqlServer compact (*.sdf) record
        /// So its decided to begin store data in plain text file with more readable/editable structure
        /// </summary>
        /// <param name="replaceTimeStamp">True - replace existed item with new value. False - keep existed</param>
        public static bool SaveToFile(bool replaceTimeStamp)
        {
            // The file always lives in the application data folder under a fixed name, regardless
            // of which path LoadFromFile was given.
            string filename = $@"{LibFs.DirAppData}{Path.DirectorySeparatorChar}{FileNameProvidersTxt}";
            try
            {
                // WriteAllLines truncates the file first, so the header row replaces any earlier
                // contents. Each provider line is then appended after it.
                File.WriteAllLines(filename, new[] { string.Join(",", ThisAppCellProviders.LocalizedNamesHeader) });
                // Writes from ProvidersColl, while LoadFromFile fills Providers. Saving straight
                // after loading writes only what is in ProvidersColl.
                foreach (var prov in ProvidersColl)
                    File.AppendAllLines(filename, new[] { prov.ToString() });
            }
            catch(Exception e)
            {
                // Any I/O failure is reported only as false. The file may then hold just the
                // header or a partial list.
                return false;
            }
            return true;
        }
        public static bool LoadFromFile(string filePath)
        {
            // clear in memory
            CellProvider removed;
            // ConcurrentBag has no Clear in this framework version, so items are drained one by
            // one before reloading.
            while (Providers.TryTake(out removed)) { }

            try
            {
                using (var reader = new StreamReader(filePath))
                {
                    // Skips the header that SaveToFile writes, so the first line is never parsed
                    // as a provider.
                    reader.ReadLine();  // first row skipped, it's Locales header row
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (string.IsNullOrEmpty(line))
                            continue;

                        CellProvider tmp = new CellProvider();
                        // Lines that fail Init are dropped silently. A bad date throws instead and
                        // ends the whole load with false, keeping the providers added so far.
                        if (tmp.Init(line))
                            Providers.Add(tmp);
                    }
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }
        public static int GetNextId()
        {
            int id = 0;
            foreach (var prov in ProvidersColl)
                id = Math.Max(id, prov.Id);
            return id + 1;
        }
        /// <summary>
        /// Stores one provider with the others. The operators window saves a new provider before it
        /// adds it to ProvidersColl, so a provider not in the list gets its line appended.
        /// </summary>
        public static bool ProviderConfigSave(CellProvider provider)
        {
            if (!SaveToFile(true))
                return false;
            if (ProvidersColl.Contains(provider))
                return true;
            try
            {
                File.AppendAllLines($@"{LibFs.DirAppData}{Path.DirectorySeparatorChar}{FileNameProvidersTxt}", new[] { provider.ToString() });
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }
        public static bool ProviderConfigDelete(CellProvider provider)
        {
            ProvidersColl.Remove(provider);
            return SaveToFile(true);
        }
        /// <summary>
        /// Source for the SIM default-code lookups on the settings screen, matched by
        /// NameLocalized.
        /// </summary>
        public static ObservableCollection<CellProvider> ProvidersColl { get; } = new ObservableCollection<CellProvider>();
        public static ConcurrentBag<CellProvider> Providers { get; } = new ConcurrentBag<CellProvider>();

        public const string FileNameProvidersTxt = "Providers.txt";
        public static TupleList<string, string> LocalizedNamesHeader { get; } = new TupleList<string, string> { { @"ANDROID_DEVICE_LANG_UA", "Name Ukr" }
                                                                                                               , { @"ANDROID_DEVICE_LANG_EN", "Name Eng" }
                                                                                                               , { @"ANDROID_DEVICE_LANG_RU", "Name Rus" }
                                                                                                               , { "NAME_LOCALIZED", "Name Localized" }
                                                                                                               , { "SELF_NUMBER_REQ", "SelfNumber Ussd" }
                                                                                                               , { "BALANCE_REQ", "Balance Ussd" }
                                                                                                               , { "DATE_TIME", "Date Time" } };
    }
}
