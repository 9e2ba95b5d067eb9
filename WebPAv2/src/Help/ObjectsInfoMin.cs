/*
 * Holds a trimmed, display-ready view of one object: its number, name, an address taken from its
 * settings text, and a list of events. Each string defaults to a placeholder until filled.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace WebPAv2.Help
{
    public class ObjectsInfoMin
    {
        [Display(Name = "Объект")]
        public MyObject Object { get; set; }

        /// <summary>
        /// A null object changes nothing and keeps the placeholders. Otherwise Address is the text
        /// after "Address=" (8 characters) up to the next CRLF or the end of Settings, so
        /// "Address=abc\r\nX=1" gives "abc"; a missing key gives an empty string.
        /// </summary>
        public void InitObjectsInfoMin(MyObject obj)
        {
            if (obj != null)
            {
                Object = obj;
                Number = obj.Number.ToString();
                Name = obj.Name;
                if (obj.Settings.Contains("Address="))
                {
                    int start = obj.Settings.IndexOf("Address=");
                    int end = obj.Settings.IndexOf("\r\n", start);
                    if (end < 0) end = obj.Settings.Length;
                    Address = obj.Settings.Substring(start + 8, end - start - 8);
                }
                else
                {
                    Address = "";
                }
               
            }
        }


        [Display(Name = "Имя объекта:")]
        public string Name { get; set; } = "Нет данных";

        [Display(Name = "Адресс объекта:")]
        public string Address { get; set; } = "Нет данных";

        [Display(Name = "№ Объекта:")]
        public string Number { get; set; } = "Нет данных";


        public List<EventObj> ListEvents { get; set; } = new List<EventObj>();


    }
}
