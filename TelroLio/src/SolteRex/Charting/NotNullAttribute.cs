using System;

namespace SolteRex.Charting
{
    /// <summary>
    /// Приватный атрибут, запрещающий использование null-значений в заданных классах.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    sealed class NotNullAttribute : Attribute
    {
    }
}
