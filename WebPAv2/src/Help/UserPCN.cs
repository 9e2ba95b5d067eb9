/*
 * Parses one entry of the user list that Login receives into a typed record. Each child of the
 * given node names its field in a name attribute. Integer fields go through TryParse into backing
 * fields, and text fields are copied as they are. Login keys these records by Name and reads Role
 * and Settings to decide the user's rights.
 */
using System.Xml;

namespace WebPAv2.Help
{
    public class UserPCN
    {
        /// <summary>
        /// Backing fields exist so the constructor can hand them to TryParse as out arguments. A
        /// failed parse stores 0.
        /// </summary>
        private int _structVer;
        private int _id;
        private int _role;
        private int _rights;
        private int _objectCount;
        private int _flags;
        private int _clientTyp;
        private int _originServerId;


        public int StructVer
        {
            get { return _structVer; }
            set
            {
                _structVer = value;

            }
        }

        public int ID
        {
            get { return _id; }
            set
            {
                _id = value;

            }
        }

        /// <summary>
        /// Login grants IsAdm for 1 or 3 and reads rights from Settings for 5 or 6; any other value
        /// yields no flags.
        /// </summary>
        public int Role
        {
            get { return _role; }
            set
            {
                _role = value;

            }
        }

        public int Rights
        {
            get { return _rights; }
            set
            {
                _rights = value;

            }
        }

        /// <summary>
        /// Login uses this as the dictionary key, so an entry with no Name child leaves it null and
        /// Dictionary.Add throws.
        /// </summary>
        public string Name { get; set; }

        public string Descr { get; set; }

        public string Password { get; set; }

        public int ObjectCount { get { return _objectCount; } set { _objectCount = value; } }

        /// <summary>
        /// CRLF-separated key=value lines; Login extracts the Rights= entry from this text.
        /// </summary>
        public string Settings { get; set; }

        public int Flags { get { return _flags; } set { _flags = value; } }

        public int ClientTyp { get { return _clientTyp; } set { _clientTyp = value; } }

        public string EventFilter { get; set; }

        public string ClientFilter { get; set; }

        public int OriginServerId { get { return _originServerId; } set { _originServerId= value; } }


        /// <summary>
        /// Every child must carry a name attribute, or the lookup throws. Unlisted names are
        /// skipped, a repeated name overwrites the earlier value, and fields the node lacks stay 0
        /// or null.
        /// </summary>
        public UserPCN(XmlNode doc)
        {
            foreach (XmlNode nd in doc.ChildNodes)
            {
                switch (nd.Attributes["name"].Value)
                {
                    case "StructVer":
                        
                        int.TryParse(nd.InnerText, out _structVer);
                        break;

                    case "ID":
                        
                        int.TryParse(nd.InnerText, out _id);
                        break;

                    case "Role":
                        int.TryParse(nd.InnerText, out _role);
                        break;
                    case "Rights":
                        int.TryParse(nd.InnerText, out _rights);
                        break;
                    case "Name":
                        Name = nd.InnerText;
                        break;

                    case "Descr":
                        Descr = nd.InnerText;
                        break;
                    case "Password":
                        Password = nd.InnerText;
                        break;
                    case "ObjectCount":
                        int.TryParse(nd.InnerText, out _objectCount);
                        break;

                    case "Settings":
                        Settings = nd.InnerText;
                        break;

                    case "Flags":
                        int.TryParse(nd.InnerText, out _flags);
                        break;

                    case "ClientTyp":
                        int.TryParse(nd.InnerText, out _clientTyp);
                        break;
                    case "EventFilter":
                        EventFilter = nd.InnerText;
                        break;

                    case "ClientFilter":
                        ClientFilter = nd.InnerText;
                        break;
                    case "OriginServerId":
                        int.TryParse(nd.InnerText, out _originServerId);
                        break;
                }
            }
        }

    }
}
