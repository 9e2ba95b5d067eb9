/*
 * Reads an event record from a whole XML document rather than a single node. It walks each child
 * of the root element and, inside each one, every field node named by its name attribute. All
 * entries write into the same properties, so a later entry overwrites whatever an earlier one set
 * for the same field. Integer fields use TryParse into backing fields, and text fields are copied
 * as they are.
 */
using System.Xml;

namespace WebPAv2.Helpers.Object
{
    public class ReadedEvent
    {
        private int _structVer;
        private int _id;
        private int _type;
        private int _autoProcess;
        private int _serverID;
        private int _number;
        private int _externalNumber;
        /// <summary>
        /// OriginServerId is the only unsigned field. It is parsed with uint.TryParse, so negative
        /// text gives 0 while values above int.MaxValue are kept.
        /// </summary>
        private uint _originServerId;
        private int _userId;


        public int StructVer { get { return _structVer; } set { _structVer = value; } }

        public int ID { get { return _id; } set { _id = value; } }

        public int Type { get { return _type; } set { _type = value; } }

        public string Name { get; set; }

        public string Descr { get; set; }

        public string Settings { get; set; }

        public int AutoProcess { get { return _autoProcess; } set { _autoProcess = value; } }

        public int ServerID { get { return _serverID; } set { _serverID = value; } }

        public int Number { get { return _number; } set { _number = value; } }

        public int ExternalNumber { get { return _externalNumber; } set { _externalNumber = value; } }

        public uint OriginServerId { get { return _originServerId; } set { _originServerId = value; } }

        public int UserId { get { return _userId; } set { _userId = value; } }

        /// <summary>
        /// The document must have a root element, and each field node must carry a name attribute,
        /// or the loops throw. Fields the document never mentions stay 0 or null.
        /// </summary>
        public ReadedEvent(XmlDocument doc)
        {
            foreach (XmlNode nd in doc.DocumentElement.ChildNodes)
            {
                foreach (XmlNode d in nd.ChildNodes)
                {
                    switch (d.Attributes["name"].Value)
                    {
                        case "StructVer":
                            // A failed parse resets the field to 0 through the out argument, even
                            // if an earlier entry had set it.
                            int.TryParse(d.InnerText, out _structVer);
                            break;

                        case "ID":
                            int.TryParse(d.InnerText, out _id);
                            break;
                        case "Type":
                            int.TryParse(d.InnerText, out _type);
                            break;
                        case "Name":
                            Name = d.InnerText;
                            break;
                        case "Descr":
                            Descr = d.InnerText;
                            break;
                        case "Settings":
                            Settings = d.InnerText;
                            break;
                        case "AutoProcess":
                            int.TryParse(d.InnerText, out _autoProcess);
                            break;

                        case "ServerID":
                            int.TryParse(d.InnerText, out _serverID);
                            break;
                        case "Number":
                            int.TryParse(d.InnerText, out _number);
                            break;
                        case "ExternalNumber":
                            int.TryParse(d.InnerText, out _externalNumber);
                            break;
                        case "OriginServerId":
                            uint.TryParse(d.InnerText, out _originServerId);
                            break;
                        case "UserId":
                            int.TryParse(d.InnerText, out _userId);
                            break;

                    }
                }
            }
        }

    }
}
