/*
 * Holds one editable row of the providers dialog: display name, icon choice, login, password, APN
 * and two USSD strings. Setting ProvIco looks the name up in CellProviderTypes.List and copies the
 * matching icon file into ProvIcoFile, so picking a type by name also picks its icon. A new row
 * starts as the not-specified entry, which ProvIsEnabled reports as false.
 */
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// view model - provider
    /// </summary>
    public class ProviderViewModel : ModuleNotifyBase
    {
        //---------------------------------------------------------
        public bool ProvIsEnabled => _provName != Application.Current.FindResource("comboNotSpecified").ToString(); 
        //---------------------------------------------------------
        private string _provIco;
        public string ProvIco
        {
            get { return _provIco; }
            set
            {
                // Assigning the same name again returns early, so no lookup runs and ProvIcoFile
                // keeps whatever it holds, even a value assigned directly.
                if (_provIco != value)
                {
                    _provIco = value;
                    foreach (CellProvider provType in CellProviderTypes.List)
                    {
                        // Under the ru-RU UI culture every type is a candidate; under any other
                        // culture only the type named "Не указан" is, so on an en-US system a
                        // ru-only type name is stored but ProvIcoFile stays unchanged.
                        if (Thread.CurrentThread.CurrentUICulture.Name == "ru-RU" || provType.Name == "Не указан")
                        {
                            if (value == provType.Name)
                            {
                                ProvIcoFile = provType.IconFile;
                                // The first matching type wins; if none matches, ProvIcoFile keeps
                                // its previous value.
                                return;
                            }
                        }
                    }
                }
            }
        }
        //---------------------------------------------------------
        private string _provIcoFile;
        public string ProvIcoFile
        {
            get { return _provIcoFile; }
            set
            {
                _provIcoFile = value;
            }
        }
        //---------------------------------------------------------
        private string _provName;
        public string ProvName
        {
            get { return _provName; }
            set
            {
                    // The dialog finds the stored provider again by comparing this value with its
                    // NameLocalized.
                    _provName = value;
            }
        }
        //---------------------------------------------------------
        private string _provLogin;
        public string ProvLogin
        {
            get { return _provLogin; }
            set
            {
                _provLogin = value;
            }
        }
        //---------------------------------------------------------
        private string _provPass;
        public string ProvPass
        {
            get { return _provPass; }
            set
            {
                _provPass = value;
            }
        }
        //---------------------------------------------------------
        private string _provApn;
        public string ProvApn
        {
            get { return _provApn; }
            set
            {
                _provApn = value;
            }
        }

        //---------------------------------------------------------
        private string _provUssd;
        public string ProvUssd
        {
            get { return _provUssd; }
            set
            {
                _provUssd = value;
            }
        }
        //---------------------------------------------------------
        private string _provUssdSelfNumber;
        public string ProvUssdSelfNumber
        {
            get { return _provUssdSelfNumber; }
            set
            {
                _provUssdSelfNumber = value;
            }
        }
        //---------------------------------------------------------
        public ProviderViewModel()
        {
            // ProvIco is set first so its lookup fills ProvIcoFile from the "Не указан" type;
            // ProvName then takes the localized not-specified text, which keeps ProvIsEnabled
            // false until a real name is assigned.
            ProvIco = "Не указан";
            ProvName = Application.Current.FindResource("comboNotSpecified").ToString();
        }
        //---------------------------------------------------------
    }
}
