/*
 * Holds one device record read from an XML document whose root element contains record elements,
 * each made of child nodes named by a name attribute. The constructor walks every record under the
 * root and every child within it, so when the root holds several records, the last value seen for
 * each name wins. Numbers go through TryParse and strings are copied. CaptureDateTime arrives as
 * hex text and is decoded into a DateTime with the private Hex2Dec helper. Nothing here catches
 * exceptions, so malformed input throws to the caller.
 */
using System;
using System.Globalization;
using System.Xml;

namespace WebPAv2.Help {
    public class Device {
        private int _structVer;
        private int _id;
        private int _number;
        private int _type;
        private int _flags;
        private int _dataSize;
        private int _state;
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

        public int Number {
            get { return _number; }
            set { _number = value; }
        }

        public int Type {
            get { return _type; }
            set { _type = value; }
        }

        public int Flags {
            get { return _flags; }
            set { _flags = value; }
        }

        /// <summary>
        /// The string properties have no initializer and stay null when their node is absent.
        /// </summary>
        public string Name { get; set; }
        public string Descr { get; set; }
        public string Password { get; set; }
        public string Settings { get; set; }
        public string Info { get; set; }
        public string SignalInfo { get; set; }
        public int DataSize {
            get { return _dataSize; }
            set { _dataSize = value; }
        }

        public string Data { get; set; }

        public int State {
            get { return _state; }
            set { _state = value; }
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
        /// doc must have a document element, and each child of a record must be an element with a
        /// name attribute, because Attributes is read without a null check. Unknown names are
        /// ignored.
        /// </summary>
        public Device(XmlDocument doc) {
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
                            case "Number":
                                int.TryParse(s.InnerText, out _number);
                                break;
                            case "Type":
                                int.TryParse(s.InnerText, out _type);
                                break;
                            case "Flags":
                                int.TryParse(s.InnerText, out _flags);
                                break;
                            case "Name":
                                Name = s.InnerText;
                                break;
                            case "Descr":
                                Descr = s.InnerText;
                                break;
                            case "Password":
                                Password = s.InnerText;
                                break;
                            case "Settings":
                                Settings = s.InnerText;
                                break;
                            case "Info":
                                Info = s.InnerText;
                                break;
                            case "SignalInfo":
                                SignalInfo = s.InnerText;
                                break;

                            case "DataSize":
                                int.TryParse(s.InnerText, out _dataSize);
                                break;
                            case "Data":
                                Data = s.InnerText;
                                break;
                            case "State":
                                int.TryParse(s.InnerText, out _state);
                                break;
                            case "CaptureDateTime": {
                                // The hex text is read two digits per byte. An odd trailing digit
                                // is dropped by the integer division, and a non-hex pair makes
                                // Hex2Dec throw FormatException.
                                byte[] b = new byte[s.InnerText.Length / 2];
                                for (int i = 0; i < b.Length; i++) {
                                    string bs = s.InnerText.Substring(i * 2, 2);
                                    b[i] = Hex2Dec(bs);
                                }

                                // Bytes 0 to 4 are second, minute, hour, day and month, and bytes
                                // 5 and 6 form the year as a 16-bit value in the machine's byte
                                // order (low byte first on little-endian hardware). Fewer than 7
                                // bytes makes ToInt16 throw, and field values outside DateTime's
                                // ranges make the constructor throw ArgumentOutOfRangeException.
                                // Bytes past index 6 are ignored.
                                _captureDateTime = new DateTime(BitConverter.ToInt16(b, 5), b[4], b[3], b[2], b[1], b[0]);

                                break;
                            }
                            case "OriginServerId":
                                // Parsed as unsigned, so a negative value fails TryParse and
                                // leaves 0.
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
        /// Converts exactly one byte written as two hex digits, for example "0A" to 10 and "FF" to
        /// 255. NumberStyles.HexNumber accepts both letter cases but no 0x prefix.
        /// </summary>
        private byte Hex2Dec(string input) {
            return byte.Parse(input, NumberStyles.HexNumber);
        }
    }
}
