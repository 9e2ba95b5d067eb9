/*
 * Holds one object group record parsed from an XML document. The constructor visits every record
 * element under the root and every named child inside it, so if the root holds several records,
 * each field ends with the last value found. Numeric fields use TryParse and store 0 on bad text,
 * with OriginServerId parsed as unsigned. String fields are copied and stay null when their node
 * is missing. Names the switch does not know are skipped.
 */
using System.Xml;

namespace WebPAv2.Help {
    public class Group {
        private int _structVer;
        private int _id;
        private int _type;
        private int _autoProcess;
        private int _serverID;
        private int _number;
        private int _externalNumber;
        private uint _originServerId;
        private int _userId;

        public int StructVer {
            get { return _structVer; }
            set { _structVer = value; }
        }

        public int ID {
            get { return _id; }
            set { _id = value; }
        }

        public int Type {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Name, Descr and Settings have no initializer, so they are null unless the XML supplies
        /// them, and a comparison with "" does not catch that case.
        /// </summary>
        public string Name { get; set; }

        public string Descr { get; set; }

        public string Settings { get; set; }

        public int AutoProcess {
            get { return _autoProcess; }
            set { _autoProcess = value; }
        }

        public int ServerID {
            get { return _serverID; }
            set { _serverID = value; }
        }

        public int Number {
            get { return _number; }
            set { _number = value; }
        }

        public int ExternalNumber {
            get { return _externalNumber; }
            set { _externalNumber = value; }
        }

        public uint OriginServerId {
            get { return _originServerId; }
            set { _originServerId = value; }
        }

        public int UserId {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// A child node without a name attribute, or a non-element child such as a comment, has no
        /// usable Attributes entry and makes this throw; nothing here catches it.
        /// </summary>
        public Group(XmlDocument doc) {
            XmlNode root = doc.DocumentElement;
                foreach (XmlNode v in root) {
                    foreach (XmlNode s in v.ChildNodes) {
                        string a = s.Attributes["name"].Value;
                        switch (a) {
                            case "StructVer":
                                int.TryParse(s.InnerText, out _structVer);
                                break;
                            case "ID":
                                int.TryParse(s.InnerText, out _id);
                                break;
                            case "Type":
                                int.TryParse(s.InnerText, out _type);
                                break;
                            case "Name":
                                Name = s.InnerText;
                                break;
                            case "Descr":
                                Descr = s.InnerText;
                                break;
                            case "Settings":
                                Settings = s.InnerText;
                                break;
                            case "AutoProcess":
                                int.TryParse(s.InnerText, out _autoProcess);
                                break;
                            case "ServerID":
                                int.TryParse(s.InnerText, out _serverID);
                                break;
                            case "Number":
                                int.TryParse(s.InnerText, out _number);
                                break;
                            case "ExternalNumber":
                                int.TryParse(s.InnerText, out _externalNumber);
                                break;
                            case "OriginServerId":
                                // A negative value, or one larger than uint allows, fails the
                                // parse and leaves 0.
                                uint.TryParse(s.InnerText, out _originServerId);
                                break;
                            case "UserId":
                                int.TryParse(s.InnerText, out _userId);
                                break;
                        }
                    }

                }
        }
    }
}
