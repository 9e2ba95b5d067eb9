using System.Collections.Generic;
using System.Windows;

namespace SolteRex
{
    /// <summary>
    /// Операторы связи, известные программе: значок и настройки по умолчанию (USSD-запросы
    /// баланса и своего номера, APN, логин, пароль). Окно операторов берёт отсюда выбор значка и
    /// кнопку "по умолчанию". Первый - "Не указан", без настроек.
    /// </summary>
    public static class CellProviderTypes
    {
        public static List<CellProvider> List { get; } = new List<CellProvider>
        {
            //               id  name        icon file              balance   login      pass       APN                    own number
            new CellProvider(1, "Не указан", "provider.others.ico",  "",      "",        "",        "",                    "")
                { NameLocalized = Application.Current.FindResource("comboNotSpecified").ToString() },
            new CellProvider(2, "МТС",       "provider.mts.ico",     "*100#", "mts",     "mts",     "internet.mts.ru",     "*111*0887#"),
            new CellProvider(3, "Билайн",    "provider.beeline.ico", "*102#", "beeline", "beeline", "internet.beeline.ru", "*110*10#"),
            new CellProvider(4, "МегаФон",   "provider.megafon.ico", "*100#", "gdata",   "gdata",   "internet",            "*205#"),
            new CellProvider(5, "Tele2",     "provider.tele2.ico",   "*105#", "",        "",        "internet.tele2.ru",   "*201#"),
        };
    }
}
