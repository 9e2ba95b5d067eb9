using System;

namespace SolteRex
{
    /// <summary>
    /// Сообщение о ходе длильнего процесса
    /// </summary>
    public class WindowProcessMessage
    {
        /// <summary>
        /// Тип сообщения
        /// </summary>
        public WindowProcessMessageTyp Typ { get; set; }

        /// <summary>
        /// Время сообщения
        /// </summary>
        public DateTime Stamp { get; set; }

        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Описание сообщения
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// Констуктор
        /// </summary>
        public WindowProcessMessage(WindowProcessMessageTyp typ, string text, string desc)
        {
            // The parameterless constructor routes here with Error and a null text and
            // description.
            this.Typ = typ;
            // Local time at construction, not when the message is displayed.
            this.Stamp = DateTime.Now;
            this.Text = text;
            this.Desc = desc;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public WindowProcessMessage() : this(WindowProcessMessageTyp.Error, null, null) { }
    }
}
