namespace SolteRex.Charting
{
    /// <summary>
    /// Предоставляет информацию о делениях, построенных для заданного диапазона значений.
    /// </summary>
    internal struct MayorLabelsInfo
    {
        /// <summary>
        /// Информация о числе и размещении отметок первичных делений.
        /// </summary>
        public object Info { get; set; }

        /// <summary>
        /// Число меток первичных делений.
        /// </summary>
        public int MayorLabelsCount { get; set; }
    }
}
