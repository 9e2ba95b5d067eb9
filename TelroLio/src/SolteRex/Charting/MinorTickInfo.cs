using System.Diagnostics;

namespace SolteRex.Charting
{
    /// <summary>
    /// Содержит данные о метке вторичного деления.
    /// </summary>
    /// <typeparam name="T">Тип данных, хранимых в коллекции меток вторичных делений.</typeparam>
    [DebuggerDisplay("{Value} @ {Tick}")]
    public struct MinorTickInfo<T>
    {
        /// <summary>
        /// Both fields are readonly, so an instance cannot change once built.
        /// default(MinorTickInfo&lt;T&gt;) has Value 0 and a default tick.
        /// </summary>
        private readonly double value;
        private readonly T tick;

        /// <summary>
        /// Относительное положение тика.
        /// </summary>
        public double Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Метка тика.
        /// </summary>
        public T Tick
        {
            get { return this.tick; }
        }

        /// <summary>
        /// Создаёт экземпляр структуры с заданными параметрами.
        /// </summary>
        /// <param name="value">Требуемое положение тика.</param>
        /// <param name="tick">Метка тика.</param>
        internal MinorTickInfo(double value, T tick)
        {
            this.value = value;
            this.tick = tick;
        }

        /// <summary>
        /// Возвращает текстовое представление структуры.
        /// </summary>
        /// <returns>Копия структуры в виде строки в формате [Value] @ [Tick].</returns>
        public override string ToString()
        {
            // Formats with the current culture, so under ru-RU a value of 0.5 prints as "0,5".
            return string.Format("{0} @ {1}", value, tick);
        }
    }
}
