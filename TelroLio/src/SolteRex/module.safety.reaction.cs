/*
 * Wraps one journal event's reaction settings as a bindable item. The constructor asks the given
 * DeviceBlockOutput2 whether the event code is enabled in its activation, deactivation and
 * always-deactivation sets. It also looks up a display text for the code in the message table that
 * matches the current UI culture. The three flags are read only once, at construction; UpdateFlags
 * raises change notifications for them so that bound views reread the property values.
 */
using System.Collections.Generic;

namespace SolteRex
{
    public class ReactEvent : ModuleNotifyBase
    {
        public string Category
        {
            get; set;
        }
        public string ReactEv
        {
            get; set;
        }
        public ushort ReactEvCode
        {
            get; set;
        }

        public bool ReactActivate
        {
            get;
            set;
        }

        public bool ReactDeactivate
        {
            get;
            set;
        }

        public bool ReactDeactivateImmediately
        {
            get;
            set;
        }

        public bool CheckEnabled
        {
            get;
            set;
        }

        public int IdxReactEv
        {
            get;
            set;
        }

        public ReactEvent( int index, string category, ushort code, DeviceBlockOutput2 dbo2, bool checkEnabled )
        {
            IdxReactEv = index;
            ReactEvCode = code;
            Category = category;
            // Each flag is a snapshot taken here; later changes on dbo2 are not reflected unless
            // the properties are assigned again.
            ReactActivate = dbo2.EvIsEnabled( dbo2.EvActivation, code );
            ReactDeactivate = dbo2.EvIsEnabled( dbo2.EvDeactivation, code );
            ReactDeactivateImmediately = 
                dbo2.EvIsEnabled( dbo2.EvDeactivationAlways, code );

            // Placeholder that stays when no table entry carries this code.
            ReactEv = "<not found>";
            CheckEnabled = checkEnabled;

            IList<JournalIDMessage.JournalIDMessageStruct> l;
            // Only the exact culture names match, so a neutral "ru" or any other region falls back
            // to the English table.
            if( System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "ru-RU" )
            {
                l = JournalIDMessage.EvRu;
            }
            else if( System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "tr-TR" )
            {
                l = JournalIDMessage.EvTr;
            }
            else
            {
                l = JournalIDMessage.EvEn;
            }

            // Linear scan in which the first entry whose _nEventID equals code supplies the text;
            // later entries with the same ID are ignored.
            foreach( JournalIDMessage.JournalIDMessageStruct jimsLoop in l )
            {
                if( code == jimsLoop._nEventID )
                {
                    ReactEv = jimsLoop._szMessage;
                    break;
                }
            }
        }

        /// <summary>
        /// Only raises notifications and does not reread dbo2, so new flag values must already be
        /// assigned to the properties before this call.
        /// </summary>
        public void UpdateFlags()
        {
            base.OnPropertyChanged( "ReactActivate" );
            base.OnPropertyChanged( "ReactDeactivate" );
            base.OnPropertyChanged( "ReactDeactivateImmediately" );
        }
    }
}
