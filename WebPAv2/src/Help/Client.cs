/*
 * Holds one client contact record and converts it between the server's XML field list and a
 * CRLF-separated Settings text. The XmlNode constructor reads child nodes by their name attribute,
 * copying numbers and strings, and for Settings it also pulls six key=value lines into Post,
 * Phone1, Phone2, Address, Email and Comment. UpdateSettings goes the other way. It strips those
 * six lines from Settings, appends fresh lines built from the properties, and turns every CRLF
 * into XML character references. Edits to the six properties reach Settings only when
 * UpdateSettings is called after them.
 */
using System;
using System.Security;
using System.Xml;

namespace WebPAv2.Help {
    public class Client {
        private int _structVer;
        private int _id;
        private int _number;
        private int _objectID;
        private int _type;
        private int _flags;
        private int _state;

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

        public int ObjectID {
            get { return _objectID; }
            set { _objectID = value; }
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
        /// Strings start empty rather than null, so the != "" checks on Settings treat a never-set
        /// value as absent.
        /// </summary>
        public string Name { get; set; } = "";

        public string Settings { get; set; } = "";

        /// <summary>
        /// Filled from the Wrk= line of Settings by the XML constructor, and written back under
        /// that same key by UpdateSettings.
        /// </summary>
        public string Post { get; set; } = "";
        public string Phone1 { get; set; } = "";
        public string Phone2 { get; set; } = "";
        public string Address { get; set; } = "";
        public string Email { get; set; } = "";
        public string Comment { get; set; } = "";

        public int State {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Leaves every number at 0 and every string empty; UpdateSettings on such an instance
        /// yields only the six key lines.
        /// </summary>
        public Client() { }


        /// <summary>
        /// Reads each child node of doc and dispatches on its name attribute. Unknown names are
        /// skipped, a number that fails int.TryParse is stored as 0, and a later node with the same
        /// name overwrites an earlier one.
        /// </summary>
        public Client(XmlNode doc) {

            // Any exception, such as a child without a name attribute or a text node whose
            // Attributes is null, ends the loop and is discarded. The object then keeps only the
            // fields read before that node.
            try {
                foreach (XmlNode s in doc.ChildNodes) {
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
                        case "ObjectID":
                            int.TryParse(s.InnerText, out _objectID);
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
                        case "Settings":
                            Settings = s.InnerText;

                            // Each key's value runs from just after the key to the next CRLF at or
                            // after the key, or to the end of the text when none follows. Example:
                            // in "Wrk=Manager\r\nPhone1=123", Wrk= gives i=0 and j=11, so
                            // Substring(4, 7) is "Manager". Phone1= gives i=13 and j=-1, which
                            // becomes 23, so Substring(20, 3) is "123".
                            if (Settings != "") {
                                int i, j;
                                // Only the first occurrence of each key is read, and a key absent
                                // from Settings leaves its property unchanged.
                                if (Settings.Contains("Wrk=")) {
                                    i = Settings.IndexOf("Wrk=", StringComparison.Ordinal);
                                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                                    if (j == -1)
                                        j = Settings.Length;
                                    // The offset 4 and the subtraction of 4 are the length of
                                    // "Wrk=". The other keys use their own lengths: 7 for Phone1=
                                    // and Phone2=, 8 for Address= and Comment=, and 4 for Eml=.
                                    Post = Settings.Substring(i + 4, j - i - 4);
                                }

                                if (Settings.Contains("Phone1=")) {
                                    i = Settings.IndexOf("Phone1=", StringComparison.Ordinal);
                                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                                    if (j == -1)
                                        j = Settings.Length;
                                    Phone1 = Settings.Substring(i + 7, j - i - 7);
                                }

                                if (Settings.Contains("Phone2=")) {
                                    i = Settings.IndexOf("Phone2=", StringComparison.Ordinal);
                                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                                    if (j == -1)
                                        j = Settings.Length;
                                    Phone2 = Settings.Substring(i + 7, j - i - 7);
                                }

                                if (Settings.Contains("Address=")) {
                                    i = Settings.IndexOf("Address=", StringComparison.Ordinal);
                                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                                    if (j == -1)
                                        j = Settings.Length;
                                    Address = Settings.Substring(i + 8, j - i - 8);
                                }

                                // Email is stored under the key Eml=, matching what UpdateSettings
                                // writes.
                                if (Settings.Contains("Eml=")) {
                                    i = Settings.IndexOf("Eml=", StringComparison.Ordinal);
                                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                                    if (j == -1)
                                        j = Settings.Length;
                                    Email = Settings.Substring(i + 4, j - i - 4);
                                }

                                // As with every key, the value stops at the first CRLF after the
                                // key, so only the first line of a multi-line comment is taken.
                                if (Settings.Contains("Comment=")) {
                                    i = Settings.IndexOf("Comment=", StringComparison.Ordinal);
                                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                                    if (j == -1)
                                        j = Settings.Length;
                                    Comment = Settings.Substring(i + 8, j - i - 8);
                                }
                            }
                            break;
                        case "State":
                            int.TryParse(s.InnerText, out _state);
                            break;
                    }

                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Rebuilds Settings from the six contact properties while keeping any other lines it
        /// already holds. Example: "Wrk=A\r\nX=1\r\nPhone1=9" first loses "Wrk=A\r\n" through
        /// Remove(0, 5 + 2). Then "Phone1=9" is removed up to the end, which leaves "X=1\r\n"
        /// before the new lines are appended.
        /// </summary>
        public void UpdateSettings() {
            // Removal is skipped for an empty Settings; the append below runs either way.
            if (Settings != "") {


                int i, j;

                if (Settings.Contains("Wrk=")) {
                    i = Settings.IndexOf("Wrk=", StringComparison.Ordinal);
                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                    // A key on the last line has no CRLF after it, so only the key and its value
                    // are removed. Otherwise the +2 also removes that line's CRLF, so no blank
                    // line is left behind.
                    if (j == -1) {
                        j = Settings.Length;
                        Settings = Settings.Remove(i, j - i);
                    }
                    else {
                        Settings = Settings.Remove(i, j - i + 2);
                    }
                }

                // The same removal is repeated for each remaining key. Each search runs on the
                // text already shortened by the previous step, so the indexes are recomputed every
                // time.
                if (Settings.Contains("Phone1=")) {
                    i = Settings.IndexOf("Phone1=", StringComparison.Ordinal);
                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                    if (j == -1) {
                        j = Settings.Length;
                        Settings = Settings.Remove(i, j - i);
                    }
                    else {
                        Settings = Settings.Remove(i, j - i + 2);
                    }
                }

                if (Settings.Contains("Phone2=")) {
                    i = Settings.IndexOf("Phone2=", StringComparison.Ordinal);
                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                    if (j == -1) {
                        j = Settings.Length;
                        Settings = Settings.Remove(i, j - i);
                    }
                    else {
                        Settings = Settings.Remove(i, j - i + 2);
                    }
                }

                if (Settings.Contains("Address=")) {
                    i = Settings.IndexOf("Address=", StringComparison.Ordinal);
                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                    if (j == -1) {
                        j = Settings.Length;
                        Settings = Settings.Remove(i, j - i);
                    }
                    else {
                        Settings = Settings.Remove(i, j - i + 2);
                    }
                }

                if (Settings.Contains("Eml=")) {
                    i = Settings.IndexOf("Eml=", StringComparison.Ordinal);
                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                    if (j == -1) {
                        j = Settings.Length;
                        Settings = Settings.Remove(i, j - i);
                    }
                    else {
                        Settings = Settings.Remove(i, j - i + 2);
                    }
                }

                if (Settings.Contains("Comment=")) {
                    i = Settings.IndexOf("Comment=", StringComparison.Ordinal);
                    j = Settings.IndexOf("\r\n", i, StringComparison.Ordinal);
                    if (j == -1) {
                        j = Settings.Length;
                        Settings = Settings.Remove(i, j - i);
                    }
                    else {
                        Settings = Settings.Remove(i, j - i + 2);
                    }
                }
            }
            // Every key is written even with an empty value, so each call yields all six lines,
            // each ending with CRLF. The request puts this text into its XML as it is, so the
            // values are escaped.
            if (Settings != "" && !Settings.EndsWith("\r\n", StringComparison.Ordinal))
                Settings = Settings + "\r\n";
            Settings = Settings + "Wrk=" + SecurityElement.Escape(Post) + "\r\n";
            Settings = Settings + "Phone1=" + SecurityElement.Escape(Phone1) + "\r\n";
            Settings = Settings + "Phone2=" + SecurityElement.Escape(Phone2) + "\r\n";
            Settings = Settings + "Address=" + SecurityElement.Escape(Address) + "\r\n";
            Settings = Settings + "Eml=" + SecurityElement.Escape(Email) + "\r\n";
            Settings = Settings + "Comment=" + SecurityElement.Escape(Comment) + "\r\n";

            // CR and LF become character references so the line breaks survive when the text is
            // placed into XML, where a parser would normalize literal line ends. This runs after
            // Escape, so the & of these references is not escaped again. From here on, Settings
            // holds the references instead of CRLF.
            Settings = Settings.Replace("\r\n", "&#x0D;&#x0A;");
        }
    }
}
