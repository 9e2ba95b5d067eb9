/*
 * Holds one object record parsed from an XML document, together with collections for its clients,
 * sensors and recent events. The constructor reads every record element under the root and each
 * named child in it. It parses numbers with TryParse, copies strings, and decodes CaptureDateTime
 * from hex with Hex2Dec. The constructor does not touch the three collections or the two Requested
 * flags, which start empty and false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace WebPAv2.Help {
    public class MyObject {
        
        /// <summary>
        /// Both flags start false and are not set by the constructor.
        /// </summary>
        public bool IsClientsAndSensorRequested;
        public bool IsLastEventRequested;
        private int _structVer;
        private int _id;
        /// <summary>
        /// CanMove has no case in the XML switch, so after construction it is 0 until set through
        /// its property.
        /// </summary>
        private int _canMove;
        private int _group;
        private int _number;
        private int _externalNumber;
        private int _deviceID;
        private int _partition;
        private int _type;
        private int _flags;
        private int _liveTimeout;
        private int _scheduleInterval;
        private int _dataSize;
        /// <summary>
        /// State is the only 64-bit field. It is parsed with long.TryParse, so values above
        /// int.MaxValue are kept whole.
        /// </summary>
        private long _state;
        private int _stateMask;
        private int _dynamicState;
        private int _messageID;
        private int _key;
        private DateTime _captureDateTime;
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

        public int CanMove {
            get { return _canMove; }
            set { _canMove = value; }
        }

        public int Group {
            get { return _group; }
            set { _group = value; }
        }

        public int Number {
            get { return _number; }
            set { _number = value; }
        }

        public int ExternalNumber {
            get { return _externalNumber; }
            set { _externalNumber = value; }
        }

        public int DeviceID {
            get { return _deviceID; }
            set { _deviceID = value; }
        }

        public int Partition {
            get { return _partition; }
            set { _partition = value; }
        }

        public int Type {
            get { return _type; }
            set { _type = value; }
        }

        public int Flags {
            get { return _flags; }
            set { _flags = value; }
        }

        public int LiveTimeout {
            get { return _liveTimeout; }
            set { _liveTimeout = value; }
        }

        public int ScheduleInterval {
            get { return _scheduleInterval; }
            set { _scheduleInterval = value; }
        }

        /// <summary>
        /// The string properties have no initializer and stay null when the XML lacks their node.
        /// </summary>
        public string Name { get; set; }

        public string Descr { get; set; }

        public string GBR { get; set; }

        public string Password { get; set; }

        public string Settings { get; set; }

        public string GUID { get; set; }

        public int DataSize {
            get { return _dataSize; }
            set { _dataSize = value; }
        }

        public string Data { get; set; }

        public long State {
            get { return _state; }
            set { _state = value; }
        }

        public int StateMask {
            get { return _stateMask; }
            set { _stateMask = value; }
        }

        public int DynamicState {
            get { return _dynamicState; }
            set { _dynamicState = value; }
        }

        public int MessageID {
            get { return _messageID; }
            set { _messageID = value; }
        }

        public int Key {
            get { return _key; }
            set { _key = value; }
        }

        public DateTime CaptureDateTime {
            get { return _captureDateTime; }
            set { _captureDateTime = value; }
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
        /// These collections start empty, and the constructor adds nothing to them. For Clients and
        /// Sensors, Dictionary.Add throws on a duplicate key, while the indexer replaces the
        /// existing entry.
        /// </summary>
        public List<EventObj> ListLastEvents { get; set; } = new List<EventObj>();
        public Dictionary<int, Client> Clients { get; set; } = new Dictionary<int, Client>();
        public Dictionary<int, Sensor> Sensors { get; set; } = new Dictionary<int, Sensor>();

        /// <summary>
        /// As in Device and Group, every record under the root is read, and a later value for a
        /// name replaces an earlier one. A child without a name attribute throws.
        /// </summary>
        public MyObject(XmlDocument doc) {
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
                            case "Group":
                                int.TryParse(s.InnerText, out _group);
                                break;
                            case "Number":
                                int.TryParse(s.InnerText, out _number);
                                break;
                            case "ExternalNumber":
                                int.TryParse(s.InnerText, out _externalNumber);
                                break;
                            case "DeviceID":
                                int.TryParse(s.InnerText, out _deviceID);
                                break;
                            case "Partition":
                                int.TryParse(s.InnerText, out _partition);
                                break;
                            case "Type":
                                int.TryParse(s.InnerText, out _type);
                                break;
                            case "Flags":
                                int.TryParse(s.InnerText, out _flags);
                                break;
                            case "LiveTimeout":
                                int.TryParse(s.InnerText, out _liveTimeout);
                                break;
                            case "ScheduleInterval":
                                int.TryParse(s.InnerText, out _scheduleInterval);
                                break;
                            case "Name":
                                Name = s.InnerText;
                                break;
                            case "Descr":
                                Descr = s.InnerText;
                                break;
                            case "GBR":
                                GBR = s.InnerText;
                                break;
                            case "Password":
                                Password = s.InnerText;
                                break;
                            case "Settings":
                                Settings = s.InnerText;
                                break;
                            case "GUID":
                                GUID = s.InnerText;
                                break;
                            case "DataSize":
                                int.TryParse(s.InnerText, out _dataSize);
                                break;
                            case "Data":
                                Data = s.InnerText;
                                break;
                            case "State":
                                long.TryParse(s.InnerText, out _state);
                                break;
                            case "StateMask":
                                int.TryParse(s.InnerText, out _stateMask);
                                break;
                            case "DynamicState":
                                int.TryParse(s.InnerText, out _dynamicState);
                                break;
                            case "MessageID":
                                int.TryParse(s.InnerText, out _messageID);
                                break;
                            case "Key":
                                int.TryParse(s.InnerText, out _key);
                                break;
                            case "CaptureDateTime": {
                                // Uses the same 7-byte hex layout as Device and EventObj: bytes 0
                                // to 4 are second, minute, hour, day and month, and bytes 5 and 6
                                // are the year in machine byte order. Fewer than 14 hex digits, or
                                // fields out of range, throw.
                                byte[] b = new byte[s.InnerText.Length / 2];
                                for (int i = 0; i < b.Length; i++) {
                                    string bs = s.InnerText.Substring(i * 2, 2);
                                    b[i] = Hex2Dec(bs);
                                }

                                _captureDateTime = new DateTime(BitConverter.ToInt16(b, 5), b[4], b[3], b[2], b[1], b[0]);

                                break;
                            }
                            case "OriginServerId":
                                uint.TryParse(s.InnerText, out _originServerId);
                                break;
                            case "UserId":
                                int.TryParse(s.InnerText, out _userId);
                                break;
                        }
                    }

                }
        }
        /// <summary>
        /// Turns two hex digits into one byte, for example "7F" into 127.
        /// </summary>
        private byte Hex2Dec(string input) {
            return byte.Parse(input, NumberStyles.HexNumber);
        }
    }
}
