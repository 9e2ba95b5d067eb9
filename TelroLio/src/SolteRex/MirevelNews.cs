/*
 * Keeps one news list for each device type. The constructor loads each list from an XML file in an
 * "updates" folder, and starts an empty list when that file is missing or loads as null. Convert
 * rebuilds every list from an HTML news table: it walks the rows with ExtractTag and files each
 * item under every type whose description appears in the row. Each item keeps the seen flag it had
 * in the current lists. The lists are replaced only if the whole page parses, and SaveAll writes
 * each list back to its own file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

namespace SolteRex
{
    public class MirevelNewsManager : ModuleNotifyBase
    {
        private ObservableCollection<MirevelDeviceNews> _news;
        public ObservableCollection<MirevelDeviceNews> News
        {
            get { return _news; }
            set { _news = value; }
        }

        /// <summary>
        /// Subfolder under SLibX.DirName that holds one XML file per device type.
        /// </summary>
        private string XML_DIR_NAME = "updates";
        private List<MirevelDeviceTyp> _typList;
        public MirevelNewsManager(List<MirevelDeviceTyp> typList)
        {
            _typList = typList;
            _news = new ObservableCollection<MirevelDeviceNews>();
            foreach (MirevelDeviceTyp t in _typList)
            {
                MirevelDeviceNews news = null;
                String fileNewsName = GetNewsFileName(t);
                if (File.Exists(fileNewsName))
                {
                    news = (MirevelDeviceNews)Xmler.LoadSerialize(fileNewsName, typeof(MirevelDeviceNews));
                }
                // News is null here both when no file exists and when loading gives null, so each
                // type in the list still gets exactly one entry, in list order.
                if (news == null)
                {
                    news = new MirevelDeviceNews(t);
                }
                _news.Add(news);
            }
        }
        private string GetNewsFileDir()
        {
            return SLibX.DirName + "\\" + XML_DIR_NAME;
        }
        private string GetNewsFileName(MirevelDeviceTyp typ)
        {
            return GetNewsFileDir() + "\\" + MirevelDevices.GetDesc(typ) + ".xml";
        }
        public void SaveAll()
        {
            String dir = GetNewsFileDir();
            // The folder is created before the first write so that every save has a target
            // directory.
            if (Directory.Exists(dir) == false)
            {
                Directory.CreateDirectory(dir);
            }
            foreach (MirevelDeviceNews n in _news)
            {
                Xmler.SaveSerialize(GetNewsFileName(n.Typ), n);
            }
        }
        public MirevelDeviceNews Search(MirevelDeviceTyp typ)
        {
            foreach(MirevelDeviceNews n in _news)
            {
                if (n.Typ == typ)
                {
                    return n;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the flag of the first item with this id in the first list of this type; an
        /// unknown type or id returns false, so such an item counts as unseen.
        /// </summary>
        public Boolean IsHaveSeen(MirevelDeviceTyp typ, UInt32 id)
        {
            foreach (MirevelDeviceNews n in _news)
            {
                if (n.Typ == typ)
                {
                    foreach (MirevelDeviceNewsItem i in n.Items)
                    {
                        if (i.Id == id)
                        {
                            return i.HaveSeen;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Points ItemIndex at the last item, so a list of 5 items gets index 4 and an empty list
        /// gets 0; only the first list of the type is changed.
        /// </summary>
        public void InitIndex(MirevelDeviceTyp typ)
        {
            foreach (MirevelDeviceNews n in _news)
            {
                if (n.Typ == typ)
                {
                    n.ItemIndex = 0;
                    if (n.Items.Count > 0)
                    {
                        n.ItemIndex = n.Items.Count - 1;
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// True only if the first list of this type holds an unseen item; an empty list or an
        /// unknown type returns false.
        /// </summary>
        public bool IsNew(MirevelDeviceTyp typ)
        {
            foreach (MirevelDeviceNews n in _news)
            {
                if (n.Typ == typ)
                {
                    foreach (MirevelDeviceNewsItem i in n.Items)
                    {
                        if (i.HaveSeen == false)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Every early return leaves _news as it was, so a page that fails to parse never wipes
        /// stored news.
        /// </summary>
        public Boolean Convert(String html)
        {
            int p = 0;
            string divBody = ExtensionString.GetBetween(html, "<div class=\"news-list\">", "</table>", ref p);
            if (divBody == null)
            {
                return false;
            }

            // p is reused as the search position inside divBody, starting from its beginning.
            p = 0;
            ObservableCollection<MirevelDeviceNews> news = new ObservableCollection<MirevelDeviceNews>();
            foreach (MirevelDeviceTyp t in _typList)
            {
                MirevelDeviceNews n = new MirevelDeviceNews(t);
                news.Add(n);
            }
            // Each pass must find another row, so if no further "<tr" is left before the end of
            // divBody, the whole conversion returns false.
            while (p < divBody.Length)
            {
                string row = ExtractTag("tr", divBody, ref p);
                if (row == null)
                {
                    return false;
                }

                // The three td searches share pp, so they return the row's first, second and third
                // cells in order.
                int pp = 0;
                string col_1 = ExtractTag("td", row, ref pp);
                if (col_1 == null)
                {
                    return false;
                }

                string col_2 = ExtractTag("td", row, ref pp);
                if (col_2 == null)
                {
                    return false;
                }

                string col_3 = ExtractTag("td", row, ref pp);
                if (col_3 == null)
                {
                    return false;
                }

                // pp is reset because the date is searched inside col_1, not inside the row.
                pp = 0;
                string date = ExtractTag("span", col_1, ref pp);
                if (date == null)
                {
                    return false;
                }
                pp = 0;
                string body = ExtractTag("p", col_3, ref pp);
                if (body == null)
                {
                    return false;
                }

                pp = 0;
                // The id comes from the first id="..." attribute in the third cell and must split
                // on "_" into exactly three parts; for "x_y_42" the third part gives 42 in base
                // 10.
                string id_s = ExtensionString.GetBetween(col_3, "id=\"", "\">", ref pp);
                if (id_s == null)
                {
                    return false;
                }
                String[] idsA = ExtensionString.SplitEx(id_s, "_");
                if(idsA.Length != 3)
                {
                    return false;
                }

                UInt32 id = ExtensionString.ToUInt32Ex(idsA[2], 10);
                // One row can be added to several types, or to none if no type description appears
                // in the second cell.
                foreach (MirevelDeviceNews nOld in news)
                {
                    if (col_2.IndexOf(MirevelDevices.GetDesc(nOld.Typ)) >= 0)
                    {
                        // Inserting at 0 reverses page order, so rows A, B, C end up as C, B, A;
                        // the seen flag is read from the lists that are about to be replaced, so
                        // it survives a rebuild.
                        nOld.Items.Insert(0, new MirevelDeviceNewsItem(id, date, body, IsHaveSeen(nOld.Typ, id)));
                    }
                }
            }
            _news = news;
            return true;
        }
        /// <summary>
        /// Finds "&lt;tag" from pos, then the next "&gt;", then "&lt;/tag&gt;", and returns the
        /// text between them. pos is moved past the closing tag. Any missing part, or empty
        /// content, gives null. The prefix match also hits longer tag names that start with tag.
        /// </summary>
        private string ExtractTag(string tag, string html, ref int pos)
        {
            string startTag = "<" + tag;
            string startTagEnd = ">";
            string endTag = "</" + tag + ">";
            int startTagPos = html.IndexOf(startTag, pos);
            if (startTagPos < 0)
            {
                return null;
            }
            int startTagEndStartPos = html.IndexOf(startTagEnd, startTagPos + startTag.Length);
            if (startTagEndStartPos <= 0)
            {
                return null;
            }
            int startTagEndEndPos = html.IndexOf(endTag, startTagEndStartPos + startTagEnd.Length);
            if (startTagEndEndPos <= 0)
            {
                return null;
            }
            // Empty content, as in "<td></td>", returns null, which makes Convert fail.
            if (startTagEndEndPos <= startTagEndStartPos + startTagEnd.Length)
            {
                return null;
            }
            // The next search starts right after the closing tag, so a tag written straight after
            // it is found too.
            pos = startTagEndEndPos + endTag.Length;
            return html.Substring(startTagEndStartPos + startTagEnd.Length, startTagEndEndPos - (startTagEndStartPos + startTagEnd.Length));
        }
    }
    /// <summary>
    /// One device type's news items plus an index into them.
    /// </summary>
    public class MirevelDeviceNews
    {
        public MirevelDeviceTyp Typ { get; set; }
        public ObservableCollection<MirevelDeviceNewsItem> Items { get; set; }
        public int ItemIndex { get; set; }
        /// <summary>
        /// Leaves Items null until it is assigned, for example by deserialization.
        /// </summary>
        public MirevelDeviceNews()
        {
        }
        public MirevelDeviceNews(MirevelDeviceTyp typ)
        {
            Typ = typ;
            Items = new ObservableCollection<MirevelDeviceNewsItem>();
            ItemIndex = 0;
        }
    }
    /// <summary>
    /// One news entry: its numeric id, date text, the paragraph's inner HTML and whether it has
    /// been seen.
    /// </summary>
    public class MirevelDeviceNewsItem
    {
        public UInt32 Id { get; set; }
        public String Date { get; set; }
        public String Html { get; set; }
        public Boolean HaveSeen { get; set; }
        public MirevelDeviceNewsItem()
        {
        }

        public MirevelDeviceNewsItem(uint id, string date, string newsHtml, bool haveSeen)
        {
            Id = id;
            Date = date;
            Html = newsHtml;
            HaveSeen = haveSeen;
        }
    }
}
