/*
 * Holds one event record read from a single XML node whose children each carry a name attribute.
 * Besides copying numbers and strings, the constructor decodes the two timestamps from hex and
 * derives OnGuard from bit 16 of ObjectState. For certain event types it also turns the hex Data
 * payload into text in EncryptData. That last step reads Type, SubType and DataSize as already
 * stored, so it depends on those nodes coming before Data in the XML. Exceptions from malformed
 * input are not caught here.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace WebPAv2.Help {
    public class EventObj {
        private int _structVer;
        private DateTime _dateTime;
        private DateTime _createDateTime;
        private int _id;
        private int _type;
        private int _subType;
        private int _deviceID;
        private int _objectID;
        private int _objectGroupID;
        private int _messageID;
        private int _objectState;
        private int _objectStateChange;
        private int _sourceType;
        private int _sourceID;
        private int _channelID;
        private int _channelNet;
        private int _serverID;
        private int _deviceAddress;
        private int _partition;
        private int _deviceNumber;
        private int _objectNumber;
        private int _sensorNumber;

        private int _pinNumber;
        private int _keyNumber;
        private int _shiftID;
        private int _dataSize;


        public int StructVer {
            get { return _structVer; }
            set { _structVer = value; }
        }

        public DateTime DateTime {
            get { return _dateTime; }
            set { _dateTime = value; }
        }

        public DateTime CreateDateTime {
            get { return _createDateTime; }
            set { _createDateTime = value; }
        }

        public int ID {
            get { return _id; }
            set { _id = value; }
        }

        public int Type {
            get { return _type; }
            set { _type = value; }
        }

        public int SubType {
            get { return _subType; }
            set { _subType = value; }
        }

        public int DeviceID {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

        public int ObjectID {
            get { return _objectID; }
            set { _objectID = value; }
        }

        public int ObjectGroupID {
            get { return _objectGroupID; }
            set { _objectGroupID = value; }
        }

        public int MessageID {
            get { return _messageID; }
            set { _messageID = value; }
        }

        /// <summary>
        /// Strings start empty, so events built with the parameterless constructor, or lacking
        /// these nodes, read as "" rather than null.
        /// </summary>
        public string Info { get; set; } = "";

        public int ObjectState {
            get { return _objectState; }
            set { _objectState = value; }
        }

        public int ObjectStateChange {
            get { return _objectStateChange; }
            set { _objectStateChange = value; }
        }

        public int SourceType {
            get { return _sourceType; }
            set { _sourceType = value; }
        }

        public int SourceID {
            get { return _sourceID; }
            set { _sourceID = value; }
        }

        public int ChannelID {
            get { return _channelID; }
            set { _channelID = value; }
        }

        public int ChannelNet {
            get { return _channelNet; }
            set { _channelNet = value; }
        }

        public int ServerID {
            get { return _serverID; }
            set { _serverID = value; }
        }

        public int DeviceAddress {
            get { return _deviceAddress; }
            set { _deviceAddress = value; }
        }

        public int Partition {
            get { return _partition; }
            set { _partition = value; }
        }

        public int DeviceNumber {
            get { return _deviceNumber; }
            set { _deviceNumber = value; }
        }

        public int ObjectNumber {
            get { return _objectNumber; }
            set { _objectNumber = value; }
        }

        public int SensorNumber {
            get { return _sensorNumber; }
            set { _sensorNumber = value; }
        }

        public int PinNumber {
            get { return _pinNumber; }
            set { _pinNumber = value; }
        }

        public string Data { get; set; } = "";

        public int KeyNumber {
            get { return _keyNumber; }
            set { _keyNumber = value; }
        }

        public int ShiftID {
            get { return _shiftID; }
            set { _shiftID = value; }
        }

        public int DataSize {
            get { return _dataSize; }
            set { _dataSize = value; }
        }

        /// <summary>
        /// Set only by the Data case of the XML constructor, and only for the event types listed
        /// there; otherwise it stays empty.
        /// </summary>
        public string EncryptData { get; set; } = "";

        public string Descr { get; set; } = "";

        public string SensorName { get; set; } = "";

        /// <summary>
        /// Derived from ObjectState during parsing; setting ObjectState later through its property
        /// does not update it.
        /// </summary>
        public bool OnGuard { get; set; }

        public EventObj() { }

        /// <summary>
        /// Unlike Device and Group, this takes one record node directly rather than a whole
        /// document. Unknown names are ignored, a failed number parse stores 0, and a child lacking
        /// a name attribute throws.
        /// </summary>
        public EventObj(XmlNode doc) {

            foreach (XmlNode s in doc.ChildNodes) {
                string a = s.Attributes["name"].Value;
                switch (a) {
                    case "StructVer":
                        int.TryParse(s.InnerText, out _structVer);
                        break;

                    case "DateTime": {
                        // The timestamp bytes are laid out as follows: bytes 0 to 4 are second,
                        // minute, hour, day and month, and bytes 5 and 6 are the year in machine
                        // byte order. At least 14 hex digits are needed, or ToInt16 throws, and
                        // out-of-range fields make the DateTime constructor throw.
                        byte[] b = new byte[s.InnerText.Length / 2];
                        for (int i = 0; i < b.Length; i++) {
                            string bs = s.InnerText.Substring(i * 2, 2);
                            b[i] = Hex2Dec(bs);
                        }

                        _dateTime = new DateTime(BitConverter.ToInt16(b, 5), b[4], b[3], b[2], b[1], b[0]);
                        break;
                    }

                    // Decoded exactly like DateTime above. Each case keeps its own local array
                    // inside its braces, so the name b can be reused.
                    case "CreateDateTime": {
                        byte[] b = new byte[s.InnerText.Length / 2];
                        for (int i = 0; i < b.Length; i++) {
                            string bs = s.InnerText.Substring(i * 2, 2);
                            b[i] = Hex2Dec(bs);
                        }

                        _createDateTime = new DateTime(BitConverter.ToInt16(b, 5), b[4], b[3], b[2], b[1], b[0]);
                        break;
                    }
                    case "ID":
                        int.TryParse(s.InnerText, out _id);
                        break;
                    case "Type":
                        int.TryParse(s.InnerText, out _type);
                        break;
                    case "SubType":
                        int.TryParse(s.InnerText, out _subType);
                        break;
                    case "DeviceID":
                        int.TryParse(s.InnerText, out _deviceID);
                        break;
                    case "ObjectID":
                        int.TryParse(s.InnerText, out _objectID);
                        break;
                    case "ObjectGroupID":
                        int.TryParse(s.InnerText, out _objectGroupID);
                        break;
                    case "MessageID":
                        int.TryParse(s.InnerText, out _messageID);
                        break;
                    case "Info":
                        Info = s.InnerText;
                        break;
                    case "ObjectState":
                        int.TryParse(s.InnerText, out _objectState);
                        // Bit 16 is the 0x10000 place: an ObjectState of 65536 or 65537 sets
                        // OnGuard true, while 65535 sets it false. A failed parse stores 0 and so
                        // gives false.
                        OnGuard = ((_objectState >> 16) & 1) == 1;
                        break;
                    case "ObjectStateChange":
                        int.TryParse(s.InnerText, out _objectStateChange);
                        break;
                    case "SourceType":
                        int.TryParse(s.InnerText, out _sourceType);
                        break;
                    case "SourceID":
                        int.TryParse(s.InnerText, out _sourceID);
                        break;
                    case "ChannelID":
                        int.TryParse(s.InnerText, out _channelID);
                        break;
                    case "ChannelNet":
                        int.TryParse(s.InnerText, out _channelNet);
                        break;
                    case "ServerID":
                        int.TryParse(s.InnerText, out _serverID);
                        break;
                    case "DeviceAddress":
                        int.TryParse(s.InnerText, out _deviceAddress);
                        break;
                    case "Partition":
                        int.TryParse(s.InnerText, out _partition);
                        break;
                    case "DeviceNumber":
                        int.TryParse(s.InnerText, out _deviceNumber);
                        break;
                    case "ObjectNumber":
                        int.TryParse(s.InnerText, out _objectNumber);
                        break;
                    case "SensorNumber":
                        int.TryParse(s.InnerText, out _sensorNumber);
                        break;
                    case "PinNumber":
                        int.TryParse(s.InnerText, out _pinNumber);
                        break;
                    case "Data":
                        Data = s.InnerText;
                        // Only event Type 3 with SubType 13, 14, 25 or 31 is decoded, and only
                        // when DataSize has already been read as positive. If the DataSize node
                        // comes after Data, _dataSize is still 0 here and EncryptData stays empty.
                        // Data itself always keeps the raw hex text.
                        if (Type == 3 && (SubType == 13 || SubType == 14 || SubType == 25 || SubType == 31)) {
                            if (_dataSize > 0) {
                                byte[] b = new byte[s.InnerText.Length / 2];
                                for (int i = 0; i < b.Length; i++) {
                                    string bs = s.InnerText.Substring(i * 2, 2);
                                    b[i] = Hex2Dec(bs);
                                }
                                // Example: hex "414243" gives bytes 65, 66 and 67, and the text
                                // "ABC". Encoding.Default is the ANSI code page on .NET Framework
                                // and UTF-8 on .NET Core, so bytes above 127 decode according to
                                // the runtime.
                                EncryptData = Encoding.Default.GetString(b, 0, b.Count());
                            }
                        }
                        break;
                    case "KeyNumber":
                        int.TryParse(s.InnerText, out _keyNumber);
                        break;
                    case "ShiftID":
                        int.TryParse(s.InnerText, out _shiftID);
                        break;
                    // Stored for the Data case above, which only sees this value if this node was
                    // read first.
                    case "DataSize":
                        int.TryParse(s.InnerText, out _dataSize);
                        break;

                }
            }
        }

        /// <summary>
        /// Same two-digit hex conversion as in Device; a pair such as "G1" throws FormatException.
        /// </summary>
        private byte Hex2Dec(string input) {
            return byte.Parse(input, NumberStyles.HexNumber);
        }
    }
}
