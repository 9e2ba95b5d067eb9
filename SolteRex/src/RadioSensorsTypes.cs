using System;
using System.Collections.Generic;

namespace SolteRex
{
    /// <summary>
    /// Типы радиодатчиков по коду из записи датчика, в радиосистеме блока DVN: Rielta - класс/версия
    /// (старшая тетрада, не 0) и Info, LiVi - LTyp, Slan - тип шлейфа; прочие - по коду типа.
    /// </summary>
    public static class RadioSensorsTypes
    {
        private class Entry
        {
            public MirevelProto Proto;
            public RadioSensor Sensor;

            public Entry(MirevelProto proto, RadioSensorTyp typ, int clver, int info, string title)
            {
                Proto = proto;
                Sensor = new RadioSensor(typ, clver, info, title);
            }
        }

        private static readonly List<Entry> List = new List<Entry>()
        {
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Guard, 19, 16, "Фотон-Ш2-РК"),
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Guard, 19, 17, "Фотон-РК"),
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Guard, 20, 33, "МК-РК-1"),
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Guard, 20, 37, "МК-РК-2"),
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Guard, 19, 49, "Стекло-3-РК"),
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Fire, 17, 65, "ПД-РК"),
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Fire, 17, 81, "ИПР-РК"),
            new Entry(MirevelProto.Rielta, RadioSensorTyp.Bell, 49, 48, "КТС-РК"),

            // Коды LTyp - те же, что различает DeviceBlockLiviSensor.
            new Entry(MirevelProto.Livi, RadioSensorTyp.Key, 0, 4097, "Брелок LiVi"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4098, "Розетка LiVi"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4099, "Сирена LiVi"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4101, "Датчик температуры LiVi TS"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4102, "Датчик температуры и влажности LiVi HTS"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4103, "Датчик разбития стекла LiVi"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Water, 0, 4104, "LEDW-WS601"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Water, 0, 4111, "LDWS-WS603"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4117, "LRM-RL401.2"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4118, "LRM-RL401"),
            new Entry(MirevelProto.Livi, RadioSensorTyp.Guard, 0, 4119, "Сирена LiVi 24 В"),
        };

        /// <summary>
        /// Тип датчика с кодом (clver, info) в радиосистеме блока dvn. У Rielta класс/версия
        /// сравнивается по старшей тетраде; у Slan названием служит тип шлейфа. Незнакомый код даёт
        /// тип Unknow с названием "Тип" и кодом.
        /// </summary>
        public static RadioSensor GetRadioSensorsByType(int clver, int info, DeviceBlockDvnBase dvn)
        {
            // Код класса/версии есть только у датчиков Rielta, какой бы протокол ни стоял в блоке.
            MirevelProto proto = (clver != 0) ? MirevelProto.Rielta : dvn.Proto;
            if (dvn.TypDevice == MirevelDeviceTyp.Stemax_TR_Astra)
                proto = MirevelProto.AstraM;
            else if (dvn.TypDevice == MirevelDeviceTyp.Stemax_TR_Pyronix)
                proto = MirevelProto.Pyronix;

            if (proto == MirevelProto.Slan)
                return new RadioSensor(RadioSensorTyp.Guard, clver, info, ((MirevelShlTyp)info).ToText());

            foreach (var entry in List)
            {
                if (entry.Proto == proto && (entry.Sensor.ClVer & 0xF0) == (clver & 0xF0) && entry.Sensor.Info == info)
                    return entry.Sensor;
            }

            return new RadioSensor(RadioSensorTyp.Unknow, clver, info, "Тип " + info.ToString());
        }
    }
}
