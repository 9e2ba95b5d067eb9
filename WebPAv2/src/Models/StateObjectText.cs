/*
 * Turns a StateObject value into its display label.
 */
using WebPAv2.Help;

namespace WebPAv2.Models
{
    /// <summary>
    /// Режим объекта словами, для списка объектов и карточки
    /// </summary>
    public static class StateObjectText
    {
        public static string Of(StateObject state)
        {
            switch (state)
            {
                case StateObject.Arm: return "На охране";
                case StateObject.Technical: return "Тех. обслуживание";
                case StateObject.Deactivation: return "Деактивирован";
                // Any value other than the three named ones, including numbers outside the enum,
                // reads as disarmed.
                default: return "Снят с охраны";
            }
        }
    }
}
