/*
 * Builds one sensor record from an XML node whose children each name a field in their name
 * attribute and carry its value as inner text. Numeric fields are parsed into backing fields with
 * TryParse, and text fields are copied as they are.
 */
using System.Xml;

namespace WebPAv2.Help
{
    public class Sensor
    {
        /// <summary>
        /// Backing fields exist so the constructor can pass them to TryParse as out arguments,
        /// which properties cannot be.
        /// </summary>
        private int _structVer;
        private int _id;
        private int _number;
        private int _objectID;
        private int _type;
        private int _flags;
        private int _state;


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

        public int Number
        {
            get { return _number; }
            set
            {
                _number = value;

            }
        }

        public int ObjectID
        {
            get { return _objectID; }
            set
            {
                _objectID = value;

            }
        }

        public int Type
        {
            get { return _type; }
            set
            {
                _type = value;

            }
        }

        public int Flags
        {
            get { return _flags; }
            set
            {
                _flags = value;

            }
        }

        public string Name { get; set; }

        public string Settings { get; set; }

        public string GUID { get; set; }

        public int State
        {
            get { return _state; }
            set
            {
                _state = value;

            }
        }

        /// <summary>
        /// Walks every child node and switches on its name attribute. Unknown names are ignored,
        /// and a repeated name overwrites the earlier value. Each child must carry a name
        /// attribute, or the lookup throws. Fields absent from the node keep their defaults of 0 or
        /// null.
        /// </summary>
        public Sensor(XmlNode doc)
        {
            foreach (XmlNode nd in doc.ChildNodes)
            {
                switch (nd.Attributes["name"].Value)
                {
                    case "StructVer":

                        // TryParse writes straight into the field, so text that is not an integer
                        // sets it to 0 rather than keeping a previous value.
                        int.TryParse(nd.InnerText, out _structVer);
                        break;

                    case "ID":

                        int.TryParse(nd.InnerText, out _id);
                        break;

                    case "Number":
                        int.TryParse(nd.InnerText, out _number);
                        break;


                    case "ObjectID":
                        int.TryParse(nd.InnerText, out _objectID);
                        break;

                    case "Type":
                        int.TryParse(nd.InnerText, out _type);
                        break;
                    case "Flags":
                        int.TryParse(nd.InnerText, out _flags);
                        break;
                    case "Name":
                        Name = nd.InnerText;
                        break;

                    case "Settings":
                        Settings = nd.InnerText;
                        break;

                    case "GUID":
                        GUID = nd.InnerText;
                        break;
                    case "State":
                        int.TryParse(nd.InnerText, out _state);
                        break;

                }
            }
        }
    }
}
