using System;
using System.Diagnostics;

namespace SolteRex.Charting
{
    /// <summary>Представляет диапазон (отрезок) пар значений.</summary>
    [Serializable]
    [DebuggerDisplay("{Min} — {Max}")]
    public struct Range<T> : IEquatable<Range<T>>
    {
        #region Private fields

        /// <summary>
        /// Nothing checks that Min is not above Max. Range(5, 1) is allowed and differs from
        /// Range(1, 5).
        /// </summary>
        private readonly T min;
        private readonly T max;

        #endregion

        #region Public properties

        /// <summary>Возвращает начальное значение диапазона значений.</summary>
        public T Min
        {
            get { return this.min; }
        }

        /// <summary>Возвращает конечное значение диапазона значений.</summary>
        public T Max
        {
            get { return this.max; }
        }

        /// <summary>Возвращает true, если начальное и конечное значения диапазона равны.</summary>
        public bool IsEmpty
        {
            // Calls Equals on min, so Min must not be null when T is a reference type. For double,
            // NaN.Equals(NaN) is true, so Range(NaN, NaN) counts as empty.
            get { return this.min.Equals(this.max); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Создаёт экземпляр структуры с заданными значениями начала и конца диапазона.
        /// </summary>
        /// <param name="min">Начальное значение, с которого определяется диапазон значений.</param>
        /// <param name="max">Конечное значение, до которого определяется диапазон значений.</param>
        public Range(T min, T max)
        {
            this.min = min;
            this.max = max;
        }

        #endregion

        #region Operations

        /// <summary>Возвращает значение, определяющее, равны ли два заданных диапазона значений.</summary>
        /// <param name="first">Первый проверяемый диапазон значений.</param>
        /// <param name="second">Второй проверяемый диапазон значений.</param>
        /// <returns>
        /// Значение true, если значения свойств <see cref="Min" /> и <see cref="Max" /> диапазонов
        /// <paramref name="first" /> и <paramref name="second" /> равны; в противном случае — значение false.
        /// </returns>
        public static bool operator ==(Range<T> first, Range<T> second)
        {
            // Same comparison as Equals(object). Min and Max are compared with their own Equals,
            // and Min must not be null for reference types.
            return first.min.Equals(second.min) && first.max.Equals(second.max);
        }

        /// <summary>Возвращает значение, определяющее, не равны ли два заданных диапазона значений.</summary>
        /// <param name="first">Первый проверяемый диапазон значений.</param>
        /// <param name="second">Второй проверяемый диапазон значений.</param>
        /// <returns>
        /// Значение true, если значения свойств <see cref="Min" /> и <see cref="Max" />
        /// диапазонов <paramref name="first" /> и <paramref name="second" /> не равны; в противном случае — значение false.
        /// </returns>
        public static bool operator !=(Range<T> first, Range<T> second)
        {
            // Written as the exact negation of ==; the two operators must change together.
            return !first.min.Equals(second.min) || !first.max.Equals(second.max);
        }

        /// <summary>Возвращает значение, определяющее, содержат ли два заданных диапазона значений одинаковые компоненты.</summary>
        /// <param name="obj">Объект для сравнения с текущим экземпляром.</param>
        /// <returns>
        /// Значение true, если компоненты <see cref="Min" /> и <see cref="Max" /> диапазонов
        /// <paramref name="obj" />  и данного диапазона равны; в противном случае — значение false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A boxed Range of a different T, or any other type, returns false.
            if (obj is Range<T>) { var range = (Range<T>)obj; return min.Equals(range.min) && max.Equals(range.max); }
            return false;
        }

        /// <summary>Возвращает хэш-код текущего экземпляра.</summary>
        /// <returns>Хэш-код текущего экземпляра.</returns>
        public override int GetHashCode()
        {
            // XOR ignores order: Range(1, 2) and Range(2, 1) get the same hash. For int, min equal
            // to max gives 0, e.g. Range(3, 3) gives 3 ^ 3 = 0.
            return this.min.GetHashCode() ^ this.max.GetHashCode();
        }

        /// <summary>Возвращает текстовое представление данного диапазона значений.</summary>
        /// <returns>Строковое представление данного диапазона значений в формате <see cref="Min" /> — <see cref="Max" />.</returns>
        public override string ToString()
        {
            // Uses the current culture for number formatting.
            return string.Format("{0} — {1}", min, max);
        }

        /// <summary>Возвращает значение, определяющее, содержат ли два заданных диапазона значений одинаковые компоненты.</summary>
        /// <param name="other">Объект для сравнения с текущим экземпляром.</param>
        /// <returns>
        /// Значение true, если компоненты <see cref="Min" /> и <see cref="Max" />
        ///  диапазонов <paramref name="other" />  и данного диапазона равны; в противном случае — значение false.
        /// </returns>
        public bool Equals(Range<T> other)
        {
            // Delegates to ==, so equality rules stay in one place.
            return this == other;
        }

        #endregion
    }
}
