/*
 * Caches each user's groups, objects and object tree and serves them to the web layer, using a
 * shared messaging library (_protoMscLib) as the only source of data. ListGroups, ListObjects and
 * ListNode first read per-user entries in HttpRuntime.Cache with a ten-minute sliding expiration,
 * and rebuild an entry from the library when it is missing. ReceivedService and ReadEvent react to
 * pushed notifications and queued events: they patch the cached dictionaries, rebuild the node
 * tree through CreateTree and store it again. ReceivedService then signals the user's SignalR
 * connections. The tree depends on both cached dictionaries, so groups and objects must be loaded
 * before the tree is built.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using SolteRex;
using System.Web;
using System.Web.Caching;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using WebPAv2.Hubs;

namespace WebPAv2.Help
{
    /// <summary>
    /// Every library reply is parsed as a NUL-terminated XML text by CreateXml. Users are keyed by
    /// name in HelperCommunication.GetUsers and by library client id in
    /// HelperCommunication.GetUsersAlt; both maps are used to move between the two.
    /// </summary>
    public class Manager
    {
        #region . Конструктор .
        /// <summary>
        /// Holds the message from the most recent failed library call made in SetObjectClient or
        /// GetListID. Successful calls leave it as it was, so it can hold an older error.
        /// </summary>
        public string LastError { get; set; } = @"";
        /// <summary>
        /// The handler is attached here, so the notifications handled in ReceivedService arrive
        /// only after an instance has been constructed. The tables filled below are read by the
        /// event and status formatting code.
        /// </summary>
        public Manager()
        {
            // Each method that talks to the server goes through this instance.
            _protoMscLib = HelperCommunication.GetProtoMscLib();
            // ReceivedService is called with a client id, a notification code and a raw payload
            // for each notification the library raises.
            _protoMscLib.EventService += ReceivedService;

            // Maps integer keys to texts. The keys run from 8 to 31, and no method shown here
            // reads this table.
            ListStatus = new Dictionary<int, string>
            {
                {8, "Авария АКБ"},
                {9, "Авария 220В"},
                {10, "Авария интерфейса RS485"},
                {11, "Авария тампера"},
                {12, "Авария Слота"},
                {13, "Тревога постановки/снятия (принуждение)"},
                {14, "Потеря активности объекта"},
                {15, "Возможное подавление объекта"},
                {16, "Объект на охране"},
                {17, "Авария TCP/IP"},
                {18, "Нарушение расписания"},
                {19, "Голосовой звонок с объекта (Call ID, DATA)"},
                {20, "Неисправность канала GPRS 1" },
                {21, "Неисправность канала GPRS 2" },
                {22, "Авария канала Ethernet" },
                {23, "Нарушение рассписания: Не на охране (иначе Нарушение охраны: Не снят с охраны)" },
                {24, "Индикатор подключения по каналу GPRS 1" },
                {25, "Индикатор подключения по каналу GPRS 2" },
                {26, "Индикатор подключения по каналу Ethernet" },
                {27, "Авария РИП" },
                {28, "Маркер изменения состояния (сбрасывается по команде 'Обработать')" },
                {29, "Объект деактивирован" },
                {30, "Потеря связи с объектом" },
                {31, "Объект на тех. обслуживании" }
            };
            // GetSensorStateDetails and GetEventReport use this as a lookup from a state byte to
            // its text. For example, a byte of 4 gives "Тревога", and 12 gives "Пожар"; IsFire
            // tests for the same values 12, 30 and 31.
            ListStatusPriority = new Dictionary<int, string>
            {
                {0, "-----------"},
                {1, "Снят, короткое замыкание"},
                {2, "Снят, обрыв"},
                {3, "Норма"},
                {4, "Тревога"},
                {5, "Тревога, короткое замыкание"},
                {6, "Тревога, обрыв"},
                {7, "Тревога, готов к постановке"},
                {8, "Снят, готов к постановке"},
                {9, "На охране, норма"},
                {10, "Неисправность пожарного ШС"},
                {11, "Внимание пожарного ШС"},
                {12, "Пожар"},
                {13, "Неисправность ШС"},
                {14, "Задержка постановки"},
                {15, "Снят с охраны"},
                {16, "Норма, технол. ШС"},
                {17, "Тревога, технол. ШС"},
                {18, "Норма, после Внимание"},
                {19, "Норма, после Пожар"},
                {20, "Тревога проходной зоны"},
                {21, "Тревога, тревожная кнопка"},
                {22, "Норма, тревожная кнопка"},
                {23, "Тревога, утечка воды"},
                {24, "Норма, утечка воды"},
                {25, "Тревога, утечка газа"},
                {26, "Норма, утечка газа"},
                {27, "Тихая тревога, короткое замыкание"},
                {28, "Тихая тревога, обрыв"},
                {29, "Тихая тревога"},
                {30, "Пожар 1"},
                {31, "Пожар 2"},
                {32, "Норма, после Пожар 1"},
                {33, "Норма, после Пожар 2"},
                {34, "Тихая тревога, тревожная кнопка" },
                {35, "КТС не восстановлена после теста" }
            };
            // Keys are formed as "<type>_<subtype>", matching the key that GetEvent,
            // GetEventReport and ReadEvent build from EventObj.Type and EventObj.SubType. For
            // example, Type 3 and SubType 2 give "3_2", which is "Тревога". An event whose key is
            // missing here is treated as unknown.
            ListEventsSys = new Dictionary<string, string>
            {
                { "1_0", "Информация" },
                { "1_1", "Ошибка" },
                { "1_2", "Потеря соединения с сервером" },
                { "1_3", "Установлено соединение с сервером;" },

                { "2_0", "Создание" },
                { "2_1", "Изменение" },
                { "2_2", "Удаление" },
                { "2_3", "Команда" },
                { "2_4", "Установлено соединение" },
                { "2_5", "Разрыв соединения" },
                { "2_6", "Обработка" },
                { "2_7", "Потеря активности" },
                { "2_8", "Восстановление активности" },
                { "2_9", "Авария TCP/IP" },
                { "2_10", "Восстановление TCP/IP" },
                { "2_11", "Неисправность канала" },
                { "2_12", "Восстановление канала" },
                { "2_13", "Возможное подавление объекта" },
                { "2_14", "Прекращение подавления объекта" },
                { "2_15", "Нарушение расписания объекта" },
                { "2_16", "Прекращение нарушения расписания" },
                { "2_17", "Подтверждение: НА ОХРАНЕ" },
                { "2_18", "Подтверждение: СНЯТ С ОХРАНЫ" },
                { "2_19", "Команда выполнена" },
                { "2_20", "Потеря связи с объектом" },
                { "2_21", "Восстановление связи с объектом" },
                { "2_22", "Тревога проходной зоны" },
                { "2_23", "Режим: На тех. обслуживании" },
                { "2_24", "Режим: Снят с тех. обслуживания" },
                { "2_25", "Нарушение расписания: Не на охране" },
                { "2_26", "Нарушение расписания: Не снят с охраны" },
                { "2_27", "ГБР: Свободен" },
                { "2_28", "ГБР: Неисправен" },
                { "2_29", "ГБР: Запрос реагирования" },
                { "2_30", "ГБР: Реагирование" },
                { "2_31", "ГБР: Отказ реагирования" },
                { "2_32", "ГБР: Обед" },
                { "2_33", "ГБР: На объекте" },
                { "2_34", "Режим: Деактивирован" },
                { "2_35", "Режим: Активирован" },
                { "2_36", "Полный сброс" },
                { "2_37", "Постановка заблокирована" },
                { "2_38", "Постановка разблокирована" },
                { "2_39", "Оповещение" },
                { "2_40", "Тестирование КТС" },
                { "2_41", "Изменение: НА ОХРАНЕ" },
                { "2_42", "Изменение: СНЯТ С ОХРАНЫ" },
                { "2_43", "Подтвержденная тревога" },
                { "2_44", "Ложная тревога" },
                { "2_45", "Отмена реагирования" },
                { "2_46", "КТС не восстановлена после теста" },

                { "3_0", "Системные параметры" },
                { "3_1", "Норма" },
                { "3_2", "Тревога" },
                { "3_3", "Тревога - Внимание" },
                { "3_4", "Тревога - Пожар" },
                { "3_5", "Тревога - Неисправность пожарного ШС" },
                { "3_6", "Неисправность ШС" },
                { "3_7", "RS485 - Норма" },
                { "3_8", "RS485 - Авария" },
                { "3_9", "АКБ - Норма" },
                { "3_10", "АКБ - Авария" },
                { "3_11", "220В - Норма" },
                { "3_12", "220В - Авария" },
                { "3_13", "Режим: НА ОХРАНЕ" },
                { "3_14", "Режим: СНЯТ С ОХРАНЫ" },
                { "3_15", "Тампер - Норма" },
                { "3_16", "Тампер - Авария" },
                { "3_17", "Рестарт устройства" },
                { "3_18", "Параметры устройства" },
                { "3_19", "Сообщение" },
                { "3_20", "Тест" },
                { "3_21", "Потеря активности" },
                { "3_22", "Опоздавшее событие" },
                { "3_23", "Выполнено обновление" },
                { "3_24", "Восстановление активности" },
                { "3_25", "Режим: СНЯТ С ОХРАНЫ(под принуждением)" },
                { "3_26", "СЛОТ - норма" },
                { "3_27", "СЛОТ - авария" },
                { "3_28", "Тревога, технол. ШС" },
                { "3_29", "Норма, после Внимание" },
                { "3_30", "Норма, после Пожар" },
                { "3_31", "Режим: НА ОХРАНЕ(под принуждением)" },
                { "3_32", "Прибытие ГБР" },
                { "3_33", "Тестовый пакет" },
                { "3_34", "Сервисный тест" },
                { "3_35", "Датчик - Тампер норма" },
                { "3_36", "Датчик - Тампер авария" },
                { "3_37", "Датчик - Основное питание норма" },
                { "3_38", "Датчик - Основное питание авария" },
                { "3_39", "Датчик - Резервное питание норма" },
                { "3_40", "Датчик - Резервное питание авария" },
                { "3_41", "Датчик - Потеря связи" },
                { "3_42", "Датчик - Восстановление связи" },
                { "3_43", "Датчик - Потеря связи (снят с охраны)" },
                { "3_44", "Датчик - Восстановление связи (снят с охраны)" },
                { "3_45", "Потеря телефонной линии" },
                { "3_46", "Восстановление телефонной линии" },
                { "3_47", "Потеря Ethernet линии" },
                { "3_48", "Восстановление Ethernet линии" },
                { "3_49", "Сбой флэш-памяти" },
                { "3_50", "Запрещенный электронный ключ" },
                { "3_51", "1-я сеть: нет регистрации" },
                { "3_52", "1-я сеть: есть регистрация" },
                { "3_53", "1-я сеть: нет регистрации (модем 2)" },
                { "3_54", "1-я сеть: есть регистрация (модем 2)" },
                { "3_55", "2-я сеть: нет регистрации" },
                { "3_56", "2-я сеть: есть регистрация" },
                { "3_57", "2-я сеть: нет регистрации (модем 2)" },
                { "3_58", "2-я сеть: есть регистрация (модем 2)" },
                { "3_59", "Неизвестный код доступа" },
                { "3_60", "Возможное подавление сотового канала связи" },
                { "3_61", "Восстановление канала после возможного подавления" },
                { "3_62", "Отключение питания" },
                { "3_63", "Подключена внешняя антенна" },
                { "3_64", "Подключена внутренняя антенна" },
                { "3_65", "Неисправность линии управления (короткое замыкание)" },
                { "3_66", "Неисправность линии управления (обрыв)" },
                { "3_67", "Линия управления в норме" },
                { "3_68", "Смена состояния скрытого выключателя" },
                { "3_69", "Задержанная тревога" },
                { "3_70", "Вход в режим локального конфигурирования" },
                { "3_71", "Выход из локального конфигурирования" },
                { "3_72", "Прибытие ГБР" },
                { "3_73", "220В - Авария РИП" },
                { "3_74", "220В - Норма РИП" },
                { "3_75", "Норма выходного напряжения БИРП" },
                { "3_76", "Авария выходного напряжения БИРП" },
                { "3_77", "Норма АКБ БИРП" },
                { "3_78", "Авария АКБ БИРП" },
                { "3_79", "Норма сети 220В БИРП" },
                { "3_80", "Авария сети 220В БИРП" },
                { "3_81", "Авария Контроль РИП" },
                { "3_82", "Норма Контроль РИП" },
                { "3_83", "Нет SIM-карт" },
                { "3_84", "Нет SIM-карт (модем 1)" },
                { "3_85", "Нет SIM-карт (модем 2)" },
                { "3_86", "Норма связи Астра" },
                { "3_87", "Авария связи Астра" },
                { "3_88", "Данные GPS" },
                { "3_89", "Данные GPS (Online)" },
                { "3_90", "Некорректные данные GPS" },
                { "3_91", "Тревога - Пожар 1" },
                { "3_92", "Тревога - Пожар 2" },
                { "3_93", "Норма, после Пожар 1" },
                { "3_94", "Норма, после Пожар 2" },
                { "3_95", "Датчик - Обновлено ПО" },
                { "3_96", "Тест, тревога КТС" },
                { "3_97", "Тест, норма КТС" },
                { "3_98", "Состояние датчика" },

                { "4_0", "Телеметрия Включение входа" },
                { "4_1", "Телеметрия Выключение входа" },
                { "4_2", "Телеметрия Авария входа" },
                { "4_3", "Телеметрия Значение" },
                { "4_4", "Телеметрия Включение выхода" },
                { "4_5", "Телеметрия Выключение выхода" },
                { "4_6", "Телеметрия Авария выхода" },

                { "5_0", "Устройства ПЦН Информация" },
                { "5_1", "Устройства ПЦН Ошибка" },

                { "6_0", "Пользователи Открытие смены" },
                { "6_1", "Пользователи Закрытие смены" },
                { "6_2", "Подключение к серверу" },
                { "6_3", "Отключение от сервера" },

                { "7_0", "Тех. обслуживание Все события" }
            };
        }
        #endregion

        #region . PrivateProperty .
        /// <summary>
        /// The library instance obtained in the constructor. Every MscIoCtrl request and every read
        /// of the event queue goes through it.
        /// </summary>
        private readonly ProtoMscLib _protoMscLib;
        #endregion

        #region . Public .
        /// <summary>
        /// Public and mutable, so callers can replace or edit the tables that the formatting
        /// methods read.
        /// </summary>
        public Dictionary<int, string> ListStatus;
        public Dictionary<int, string> ListStatusPriority;
        public Dictionary<string, string> ListEventsSys;
        #endregion

        #region . Внутренние методы .
        /// <summary>
        /// Handles a library notification for client id. Most codes update one cached dictionary
        /// and then rebuild and re-store that user's tree under "&lt;user&gt;|ListNode". Any
        /// exception is logged, and the SignalR signal at the end is then skipped.
        /// </summary>
        private void ReceivedService(int id, int code, byte[] info)
        {
            try
            {
                // Notifications for a client id with no mapped user are dropped before any work is
                // done. The same check inside each case therefore always passes.
                if (!HelperCommunication.GetUsersAlt.ContainsKey(id)) return;
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                // Codes that are not listed in this switch still reach the SignalR notification
                // below.
                switch (code)
                {
                    case 0: //Создание
                        if (HelperCommunication.GetUsersAlt.ContainsKey(id))
                        {
                            var obj = CreateObject(info, id);
                            if (obj != null)
                            {
                                // TryAdd leaves an existing entry with the same ID untouched. A
                                // repeated creation notice therefore does not overwrite the cached
                                // object.
                                ListObjects(HelperCommunication.GetUsersAlt[id]).TryAdd(obj.ID, obj);
                                // The tree is rebuilt from scratch after each change, because the
                                // node objects are not updated in place.
                                var nodes = CreateTree(HelperCommunication.GetUsersAlt[id]);
                                HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[id] + "|ListNode", nodes, null,
                                    Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                            }
                        }
                        break;
                    case 1: //Удаление
                        if (HelperCommunication.GetUsersAlt.ContainsKey(id))
                        {
                            // The removal payload is parsed straight into a MyObject, without
                            // asking the server for clients and sensors, because only its ID is
                            // needed.
                            var xml = CreateXml(info);
                            if (xml != null)
                            {
                                var obj = new MyObject(xml);
                                // If the ID is not cached, TryRemove simply returns false and the
                                // tree is still rebuilt.
                                ListObjects(HelperCommunication.GetUsersAlt[id]).TryRemove(obj.ID, out obj);
                                var nodes = CreateTree(HelperCommunication.GetUsersAlt[id]);
                                HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[id] + "|ListNode", nodes, null,
                                    Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                            }
                        }
                        break;
                    case 2: //Обработать (пришло событие)
                    case 15: //Передвижение объектов
                        if (HelperCommunication.GetUsersAlt.ContainsKey(id))
                        {
                            string str = Encoding.Default.GetString(info, 0, info.Count());
                            var obj = CreateObject(info, id);

                            if (obj != null)
                            {
                                // Settings is read as lines of "key=value" ending in "\r\n". For
                                // "CanMove=2\r\n" the value between the 8-character prefix and the
                                // line end parses to 2. Text that does not parse leaves CanMove at
                                // 0.
                                int indexCanMove = obj.Settings.IndexOf("CanMove=");
                                if (indexCanMove != -1)
                                {
                                    int end = obj.Settings.IndexOf("\r\n", indexCanMove);
                                    string temp = obj.Settings.Substring(indexCanMove + 8, end - indexCanMove - 8);
                                    int canMove = 0;
                                    int.TryParse(temp, out canMove);
                                    obj.CanMove = canMove;
                                }
                                // Objects with CanMove 1 are not stored here, which matches
                                // LoadObjects, where such objects are never loaded.
                                if (obj.CanMove != 1)
                                {
                                    // The fresh object from the server lacks the locally kept
                                    // last-event data, so that data is copied from the cached
                                    // copy. If the ID is not in the cache, the indexer throws and
                                    // the exception is logged.
                                    obj.IsLastEventRequested =
                                        ListObjects(HelperCommunication.GetUsersAlt[id])[obj.ID].IsLastEventRequested;
                                    obj.ListLastEvents = ListObjects(HelperCommunication.GetUsersAlt[id])[obj.ID].ListLastEvents;

                                    // The whole cached object is replaced, so any clients and
                                    // sensors it holds come from the CreateObject call above.
                                    ListObjects(HelperCommunication.GetUsersAlt[id])[obj.ID] = obj;
                                    var nodes = CreateTree(HelperCommunication.GetUsersAlt[id]);
                                    HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[id] + "|ListNode", nodes, null,
                                        Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                                }
                            }
                        }
                        break;
                    case 12: //Создание группы
                        if (HelperCommunication.GetUsersAlt.ContainsKey(id))
                        {
                            var xml = CreateXml(info);
                            if (xml != null)
                            {
                                var gr = new Group(xml);
                                ListGroups(HelperCommunication.GetUsersAlt[id]).TryAdd(gr.ID, gr);
                                var nodes = CreateTree(HelperCommunication.GetUsersAlt[id]);
                                HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[id] + "|ListNode", nodes, null,
                                    Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                            }
                        }
                        break;
                    case 13: //Удаление группы
                        if (HelperCommunication.GetUsersAlt.ContainsKey(id))
                        {
                            var xml = CreateXml(info);
                            if (xml != null)
                            {
                                var gr = new Group(xml);
                                // After a group is removed, the full object list is reloaded from
                                // the server and cached again before the tree is rebuilt from it.
                                ListGroups(HelperCommunication.GetUsersAlt[id]).TryRemove(gr.ID, out gr);

                                var objs = LoadObjects(HelperCommunication.GetUsersAlt[id]);
                                HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[id] + "|ListObjects", objs, null,
                                    Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);

                                var nodes = CreateTree(HelperCommunication.GetUsersAlt[id]);
                                HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[id] + "|ListNode", nodes, null,
                                    Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                            }
                        }
                        break;
                    case 14: //Изменение группы
                        if (HelperCommunication.GetUsersAlt.ContainsKey(id))
                        {
                            var xml = CreateXml(info);
                            if (xml != null)
                            {
                                var gr = new Group(xml);
                                // The indexer adds the group when its ID is not cached yet, and
                                // replaces it when it is.
                                ListGroups(HelperCommunication.GetUsersAlt[id])[gr.ID] = gr;

                                var nodes = CreateTree(HelperCommunication.GetUsersAlt[id]);
                                HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[id] + "|ListNode", nodes, null,
                                    Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                            }
                        }
                        break;
                    case 16: //обрыв связи
                        break;
                    case 17: //отправить сигнал отключить пользователя
                        // Disconnects the client id at the library level. No cache entry is
                        // changed.
                        _protoMscLib.MscDisconnect(id);
                        break;
                }

                stopWatch.Stop();

                // The hub context is fetched outside the switch, so every handled notification,
                // including codes 16 and 17, ends with the signal.
                var context = GlobalHost.ConnectionManager.GetHubContext<ObjectHub>();
                // Finds every SignalR connection id whose mapped user name equals this client's
                // user. Where always yields a sequence, never null, so an empty result just sends
                // nothing.
                var client = HelperCommunication.GetUsersSignalR.Where(x => x.Value == HelperCommunication.GetUsersAlt[id]).Select(y => y.Key);
                if (client != null)
                {
                    foreach (var item in client)
                    {
                        // Each matching browser connection receives the same message "2".
                        context.Clients.Client(item).addMessage("2");
                    }
                }
            }
            catch (Exception ex)
            {
                // The payload is left out of the log entry, and "#" stands in its place.
                HelperCommunication.GetLogger().Error(ex, @"Manager.ReceivedService(" + id + @", " + code + @", #)");
            }
        }
        /// <summary>
        /// Builds a MyObject from an XML payload, then fills its clients and sensors with two
        /// further MscIoCtrl requests that carry the object ID as their input. It returns null when
        /// the payload holds no XML, and also returns null and logs when any step throws.
        /// </summary>
        public MyObject CreateObject(byte[] data, int idClient)
        {
            try
            {
                var xml = CreateXml(data);
                if (xml != null)
                {
                    // The ID is packed as the 4 bytes from BitConverter, which uses the machine's
                    // byte order, as the request input.
                    var myObj = new MyObject(xml);
                    var listId = new List<byte>();
                    listId.AddRange(BitConverter.GetBytes(myObj.ID));
                    byte[] dataReceived = null;

                    // If a request fails, the object keeps whatever Clients or Sensors MyObject
                    // gave it, and the method still carries on.
                    if (_protoMscLib.MscIoCtrl(idClient, 9, listId.ToArray(), ref dataReceived))
                    {
                        var xmlClients = CreateXml(dataReceived);
                        if (xmlClients != null)
                        {
                            var clients = new Dictionary<int, Client>();
                            foreach (XmlNode itemData in xmlClients.DocumentElement.ChildNodes)
                            {
                                var client = new Client(itemData);
                                // Dictionary.Add throws on a repeated client ID. That exception is
                                // caught below, so the method returns null.
                                clients.Add(client.ID, client);
                            }
                            myObj.Clients = clients;
                        }
                    }

                    // dataReceived still holds the previous reply at this point. It is passed by
                    // ref, and the library is relied on to replace it.
                    if (_protoMscLib.MscIoCtrl(idClient, 8, listId.ToArray(), ref dataReceived))
                    {
                        var xmlSensors = CreateXml(dataReceived);
                        if (xmlSensors != null)
                        {
                            var sensors = new Dictionary<int, Sensor>();
                            foreach (XmlNode itemData in xmlSensors.DocumentElement.ChildNodes)
                            {
                                var sensor = new Sensor(itemData);
                                // Sensors are keyed by Number rather than by ID. GetEvent,
                                // GetEventReport and ReadEvent look them up by
                                // EventObj.SensorNumber.
                                sensors.Add(sensor.Number, sensor);
                            }
                            myObj.Sensors = sensors;
                        }
                    }

                    // The flag is set even when either request failed, so GetEventReport will not
                    // ask for these lists again.
                    myObj.IsClientsAndSensorRequested = true;
                    return myObj;
                }
                return null;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.CreateObject(data, " + idClient + @")");
                return null;
            }
        }
        /// <summary>
        /// Sends one client record as a windows-1251 XML document to the server for
        /// client.ObjectID. It returns the library's result, and on failure it stores the library's
        /// error code and message in LastError.
        /// </summary>
        public bool SetObjectClient(int idClient, Client client)
        {
            try
            {
                // UpdateSettings runs before the XML is built, so the Settings value written below
                // is the one it produces.
                client.UpdateSettings();
                // Only Name passes through SecurityElement.Escape, which turns characters such as
                // "<" and "&" into entities. Every other field is inserted as its string form.
                var strXml =
                    new StringBuilder(
                        "<?xml version=\"1.0\" encoding=\"windows-1251\" ?>" +
                         "<clientlist>" +
                           "<client>"+
                            "<var name=\"StructVer\">"+client.StructVer+"</var>" +
                            "<var name=\"ID\">"+client.ID+"</var>" +
                            "<var name=\"Number\">"+client.Number+"</var>" +
                            "<var name=\"ObjectID\">"+client.ObjectID+"</var>" +
                            "<var name=\"Type\">"+client.Type+"</var>" +
                            "<var name=\"Flags\">"+client.Flags+"</var>" +
                            "<var name=\"Name\">"+SecurityElement.Escape(client.Name)+"</var>" +
                            "<var name=\"Settings\">"+client.Settings+"</var>" +
                            "<var name=\"State\">"+client.State+"</var>" +
                            "</client></clientlist>");

                var listData = new List<byte>();
                // The request input is the object ID as 4 bytes. The XML travels in the ref
                // buffer, which carries data into the call as well as out of it.
                listData.AddRange(BitConverter.GetBytes(client.ObjectID));

                var xmlBytes = new List<byte>();
                xmlBytes.AddRange(Encoding.Default.GetBytes(strXml.ToString()));

                var dataReceived = xmlBytes.ToArray();
                // The XML is encoded with Encoding.Default, so the declared windows-1251 encoding
                // matches only where that is the system code page.
                var isSaved = _protoMscLib.MscIoCtrl(idClient, 203, listData.ToArray(), ref dataReceived);

                var lastError = _protoMscLib.LastError;
                if (!isSaved)
                    LastError = @"Ошибка при сохранении клиента. CodeError : " + lastError.Code
                        + @";\nСообщение: " + lastError.Message + @".";
                return isSaved;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.SetObjectClient(ObjectID - " + client.ObjectID + @", idClient - "+client.ID+@")");
                return false;
            }
        }

        /// <summary>
        /// Returns the cached group dictionary for a user, loading it from the server on a miss. It
        /// returns null for a name not in GetUsers, or when an exception is logged.
        /// </summary>
        public ConcurrentDictionary<int, Group> ListGroups(string nameUser)
        {
            try
            {
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                {
                    // Every read counts as user activity, including reads made from notification
                    // handlers.
                    HelperCommunication.GetUsers[nameUser].LastActivity = DateTime.Now;
                    // An entry of another type under the same key is ignored and replaced by a
                    // fresh load.
                    if (HttpRuntime.Cache[nameUser + "|ListGroups"] != null)
                    {
                        var data = HttpRuntime.Cache[nameUser + "|ListGroups"];
                        if (data is ConcurrentDictionary<int, Group>)
                        {
                            return data as ConcurrentDictionary<int, Group>;
                        }
                    }
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    var groups = LoadGroups(nameUser);
                    // The sliding ten-minute expiration restarts on each cache read. Idle users'
                    // data drops out and is reloaded on their next access.
                    HttpRuntime.Cache.Insert(nameUser + "|ListGroups", groups, null, Cache.NoAbsoluteExpiration,
                        new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                    stopWatch.Stop();
                    return groups;
                }
                return null;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.ListGroups(" + nameUser + @")");
                return null;
            }
        }
        /// <summary>
        /// Works like ListGroups for the object dictionary under "&lt;user&gt;|ListObjects".
        /// Callers elsewhere in this class index its result directly, so a null return ends in the
        /// exception handler of the calling method.
        /// </summary>
        public ConcurrentDictionary<int, MyObject> ListObjects(string nameUser)
        {
            try
            {
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                {
                    HelperCommunication.GetUsers[nameUser].LastActivity = DateTime.Now;
                    if (HttpRuntime.Cache[nameUser + "|ListObjects"] != null)
                    {
                        var data = HttpRuntime.Cache[nameUser + "|ListObjects"];
                        if (data is ConcurrentDictionary<int, MyObject>)
                        {
                            return data as ConcurrentDictionary<int, MyObject>;
                        }
                    }
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    var objects = LoadObjects(nameUser);
                    HttpRuntime.Cache.Insert(nameUser + "|ListObjects", objects, null, Cache.NoAbsoluteExpiration,
                        new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                    stopWatch.Stop();
                    return objects;
                }
                return null;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.ListObjects(" + nameUser + @")");
                return null;
            }
        }
        /// <summary>
        /// Returns the user's cached node tree or builds it with CreateTree. Unlike the other two
        /// cache readers, it returns an empty list rather than null on an unknown user or an error.
        /// </summary>
        public List<Node> ListNode(string nameUser)
        {
            try
            {
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                {
                    HelperCommunication.GetUsers[nameUser].LastActivity = DateTime.Now;
                    if (HttpRuntime.Cache[nameUser + "|ListNode"] != null)
                    {
                        var data = HttpRuntime.Cache[nameUser + "|ListNode"];
                        if (data is List<Node>)
                        {
                            return data as List<Node>;
                        }
                    }
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    var nodes = CreateTree(nameUser);
                    HttpRuntime.Cache.Insert(nameUser + "|ListNode", nodes, null, Cache.NoAbsoluteExpiration,
                        new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                    stopWatch.Stop();
                    return nodes;
                }
                return new List<Node>();
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.ListNode(" + nameUser + @")");
                return new List<Node>();
            }
        }

        /// <summary>
        /// Fills all three cache entries for a user in a fixed order. CreateTree reads groups and
        /// objects through ListGroups and ListObjects, so building the tree last lets it find both
        /// in the cache instead of reloading them.
        /// </summary>
        public bool LoadData(string nameUser)
        {
            try
            {
                var stopWatch = new Stopwatch();
                var allTime = new Stopwatch();
                stopWatch.Start();
                allTime.Start();
                // LoadGroups does not check the user's registration here, so an unknown name
                // yields an empty dictionary that is still cached.
                var groups = LoadGroups(nameUser);
                HttpRuntime.Cache.Insert(nameUser + "|ListGroups", groups, null, Cache.NoAbsoluteExpiration,
                    new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                HelperCommunication.GetLogger().Debug(@"Кеш: ListGroups: "+ nameUser + @". Время выполнения - " + stopWatch.Elapsed + @".");

                stopWatch.Restart();
                var objects = LoadObjects(nameUser);
                HttpRuntime.Cache.Insert(nameUser + "|ListObjects", objects, null, Cache.NoAbsoluteExpiration,
                    new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                HelperCommunication.GetLogger().Debug(@"Кеш: ListObjects: "+ nameUser + @". Время выполнения - " + stopWatch.Elapsed + @".");

                stopWatch.Restart();
                var nodes = CreateTree(nameUser);
                HttpRuntime.Cache.Insert(nameUser + "|ListNode", nodes, null, Cache.NoAbsoluteExpiration,
                    new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                HelperCommunication.GetLogger().Debug(@"Кеш: ListNode / Create Tree: "+ nameUser + @". Время выполнения - " + stopWatch.Elapsed + @".");

                stopWatch.Restart();
                stopWatch.Stop();
                allTime.Stop();

                HelperCommunication.GetLogger().Debug(@"Кеш: Загрузка всех данных для: "+ nameUser + @". Время выполнения - " + allTime.Elapsed + @".");

                // True means only that no exception was thrown. Groups or objects that failed to
                // load are simply absent from the cache.
                return true;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.LoadData(" + nameUser + @")");
                return false;
            }
        }
        /// <summary>
        /// Fetches the list of group IDs, then requests each group separately and parses the reply
        /// into a Group. Groups whose request fails or whose reply holds no XML are skipped, so the
        /// result can be partial. Exceptions are logged, and the groups read so far are returned.
        /// </summary>
        public ConcurrentDictionary<int, Group> LoadGroups(string nameUser)
        {
            var dict = new ConcurrentDictionary<int, Group>();
            try
            {
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                {
                    // GetListID returns one integer ID for every 4 bytes of the reply. For
                    // example, 12 bytes give three group IDs.
                    var idGroups = GetListID(HelperCommunication.GetUsers[nameUser].IdClient, 14);
                    HelperCommunication.GetLogger().Trace(@"Manager.LoadGroups(" + nameUser + @") ; ListID Count - " + idGroups.Count);

                    if (idGroups == null) return null;
                    byte[] dataReceived = null;
                    // Each group costs one extra server round trip, so loading time grows with the
                    // group count.
                    foreach (var idGroup in idGroups)
                    {
                        var list = new List<byte>();
                        list.AddRange(BitConverter.GetBytes(idGroup));
                        dataReceived = null;
                        // The request input is the group ID as 4 bytes. The result is stored under
                        // the requested ID rather than under the ID read from the XML.
                        if (_protoMscLib.MscIoCtrl(HelperCommunication.GetUsers[nameUser].IdClient, 15, list.ToArray(), ref dataReceived))
                        {
                            var xml = CreateXml(dataReceived);
                            if (xml != null)
                                dict.TryAdd(idGroup, new Group(xml));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.LoadGroups(" + nameUser + @")");
            }
            return dict;
        }
        /// <summary>
        /// Works like LoadGroups for objects. The extra step is that the CanMove value is parsed
        /// from each object's Settings, and objects with CanMove 1 are left out of the result.
        /// </summary>
        public ConcurrentDictionary<int, MyObject> LoadObjects(string nameUser)
        {
            var dict = new ConcurrentDictionary<int, MyObject>();
            try
            {
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                {
                    // Clients and sensors are not fetched here. They are loaded later by
                    // LoadClientsAndSensors when IsClientsAndSensorRequested is still false.
                    var idObjects = GetListID(HelperCommunication.GetUsers[nameUser].IdClient, 0);
                    HelperCommunication.GetLogger().Trace(@"Manager.LoadObjects(" + nameUser + @") ; idObjects Count - " + idObjects.Count);

                    if (idObjects == null) return null;
                    byte[] dataReceived = null;
                    foreach (var idObject in idObjects)
                    {
                        var list = new List<byte>();
                        list.AddRange(BitConverter.GetBytes(idObject));
                        dataReceived = null;
                        if (_protoMscLib.MscIoCtrl(HelperCommunication.GetUsers[nameUser].IdClient, 2, list.ToArray(), ref dataReceived))
                        {
                            var xml = CreateXml(dataReceived);
                            if (xml != null)
                            {
                                var obj = new MyObject(xml);
                                // Uses the same "CanMove=" line parsing as ReceivedService. For
                                // Settings "CanMove=1\r\n" the object is skipped by the check that
                                // follows.
                                int indexCanMove = obj.Settings.IndexOf("CanMove=");
                                if (indexCanMove != -1)
                                {
                                    int end = obj.Settings.IndexOf("\r\n", indexCanMove);
                                    string temp = obj.Settings.Substring(indexCanMove + 8, end-indexCanMove-8);
                                    int canMove = 0;
                                    int.TryParse(temp, out canMove);
                                    obj.CanMove = canMove;
                                }
                                if (obj.CanMove != 1) dict.TryAdd(idObject, obj);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.LoadObjects(" + nameUser + @")");
            }
            return dict;
        }
        /// <summary>
        /// Fills obj.Clients and obj.Sensors from two requests keyed by obj.ID, and then marks the
        /// object as requested. On an exception, including a repeated client ID or sensor number,
        /// the error is logged and the flag stays false.
        /// </summary>
        public void LoadClientsAndSensors(MyObject obj, string nameUser)
        {
            try
            {
                var list = new List<byte>();
                list.AddRange(BitConverter.GetBytes(obj.ID));
                byte[] dataReceived = null;

                // The user name must be registered. Otherwise the GetUsers indexer throws and the
                // error is only logged.
                if (_protoMscLib.MscIoCtrl(HelperCommunication.GetUsers[nameUser].IdClient, 9, list.ToArray(), ref dataReceived))
                {
                    var xml = CreateXml(dataReceived);
                    if (xml != null)
                    {
                        var dict = new Dictionary<int, Client>();
                        foreach (XmlNode item in xml.DocumentElement.ChildNodes)
                        {
                            var client = new Client(item);
                            dict.Add(client.ID, client);
                        }
                        obj.Clients = dict;
                    }
                }

                if (_protoMscLib.MscIoCtrl(HelperCommunication.GetUsers[nameUser].IdClient, 8, list.ToArray(), ref dataReceived))
                {
                    var xml = CreateXml(dataReceived);
                    if (xml != null)
                    {
                        var dict = new Dictionary<int, Sensor>();
                        foreach (XmlNode item in xml.DocumentElement.ChildNodes)
                        {
                            var sensor = new Sensor(item);
                            dict.Add(sensor.Number, sensor);
                        }
                        obj.Sensors = dict;
                    }
                }

                obj.IsClientsAndSensorRequested = true;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.LoadClientsAndSensors(" + nameUser + @")");
            }
        }
        /// <summary>
        /// Sends an arm or disarm command for one object. It returns the library's result, or false
        /// for an unknown user or a thrown exception.
        /// </summary>
        public bool ToArm(string nameUser, int idObject, bool arm)
        {
            try
            {
                var list = new List<byte>();
                list.AddRange(BitConverter.GetBytes(idObject));
                // The command input is three 4-byte integers: the object ID, then 13 to arm or 12
                // to disarm, then 0. That makes 12 bytes in all.
                list.AddRange(BitConverter.GetBytes(arm ? 13 : 12));
                list.AddRange(BitConverter.GetBytes(0));
                byte[] dataReceived = null;
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                    return _protoMscLib.MscIoCtrl(HelperCommunication.GetUsers[nameUser].IdClient, 402, list.ToArray(), ref dataReceived);
                return false;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.ToArm(" + nameUser + ", " + idObject + ", " + arm + ")");
                return false;
            }
        }
        /// <summary>
        /// Returns the ListStatusPriority text for the state byte of a sensor event, or an empty
        /// string when the event does not qualify. Callers then fall back to the generic
        /// ListEventsSys text.
        /// </summary>
        private string GetSensorStateDetails(EventObj ev)
        {
            // UInt16.MaxValue in SensorNumber marks an event that is not tied to a sensor.
            if (ev.SensorNumber == UInt16.MaxValue) return "";
            // Only a 4-byte payload held as 8 hex characters qualifies, and its first two
            // characters are the state byte.
            if (ev.DataSize != 4 || ev.Data.Length != 8) return "";
            if (ev.Type != 3) return "";
            // These fifteen Type 3 subtypes are the only ones whose data is read as a sensor
            // state. All other subtypes produce an empty string.
            if (
                (ev.SubType != 1) && (ev.SubType != 2) && (ev.SubType != 96) && (ev.SubType != 97)
                && (ev.SubType != 5) && (ev.SubType != 3) && (ev.SubType != 28) && (ev.SubType != 4) && (ev.SubType != 91)
                && (ev.SubType != 92) && (ev.SubType != 6) && (ev.SubType != 29) && (ev.SubType != 30) && (ev.SubType != 93)
                && (ev.SubType != 94)
            ) return "";
            try
            {
                // For Data "05000000", the text "05" parses to 5, and the lookup gives "Тревога,
                // короткое замыкание".
                string s = ev.Data.Substring(0, 2);
                byte state = byte.Parse(s, System.Globalization.NumberStyles.HexNumber);
                // A byte that has no entry in the table, such as 200, throws KeyNotFoundException.
                // The handler swallows it, so the empty string is returned.
                return ListStatusPriority[state];
            }
            catch (Exception) { }
            return "";
        }
        /// <summary>
        /// Builds a filter for one object's most recent events of the types that ReadEvent also
        /// tracks, and passes it to the string overload.
        /// </summary>
        public List<EventObj> GetEvent(string nameUser, int idObject)
        {
            string str = "object_id=" + idObject + " AND " +
                         "((event_type=2 AND (event_subtype=13 OR event_subtype=14 OR event_subtype=16 OR " +
                         "event_subtype=22 OR event_subtype=23 OR event_subtype=24 OR event_subtype=25 OR " +
                         "event_subtype=26)) " +
                         "OR (event_type=3 AND (event_subtype=1 OR event_subtype=2 OR event_subtype=3 OR " +
                         "event_subtype=4 OR event_subtype=5 OR event_subtype=6 OR event_subtype=13 OR " +
                         "event_subtype=14 OR event_subtype=15 OR event_subtype=16 OR event_subtype=25 OR " +
                         "event_subtype=28 OR event_subtype=29 OR event_subtype=30 OR event_subtype=31 OR " +
                         "event_subtype=91 OR event_subtype=92 OR event_subtype=93 OR event_subtype=94)))";
            // The filter is sent as text to the server, which uses the ORDER BY and LIMIT parts to
            // return the newest ten by event_id.
            str += @" ORDER BY event_id DESC LIMIT 10";  // Последние 10 событий!!!
            // The string overload returns null for an unknown user or an error, and that null
            // becomes an empty list here.
            return GetEvent(nameUser, str) ?? new List<EventObj>();
        }
        /// <summary>
        /// Sends a free-form event query and turns each returned node into an EventObj with a
        /// readable Descr. It returns an empty list when the request fails, and null when the user
        /// is unknown or an exception occurs.
        /// </summary>
        public List<EventObj> GetEvent(string nameUser, string request)
        {
            try
            {
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                {
                    var list = new List<byte>();
                    // The query is sent as ASCII followed by one zero byte, so any non-ASCII
                    // character becomes "?".
                    list.AddRange(Encoding.ASCII.GetBytes(request));
                    list.Add(0);
                    byte[] dataReceived = null;
                    var idClient = HelperCommunication.GetUsers[nameUser].IdClient;
                    var isReceived = _protoMscLib.MscIoCtrl(idClient, 17, list.ToArray(), ref dataReceived);
                    var retList = new List<EventObj>();
                    if (isReceived)
                    {
                        var xml = CreateXml(dataReceived);
                        if (xml != null)
                        {
                            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
                            {
                                var ev = new EventObj(node);
                                // For Type 2 and SubType 5, the key is "2_5".
                                string key = ev.Type + "_" + ev.SubType;
                                if (ListEventsSys.ContainsKey(key))
                                {
                                    // Sensor state text takes priority over the generic event text
                                    // when GetSensorStateDetails can decode one.
                                    string t = GetSensorStateDetails(ev);
                                    if (t == "")
                                        t = ListEventsSys[key];
                                    // Info and EncryptData are appended only when they are not
                                    // empty. For example, "Норма; text" is the result when Info is
                                    // "text" and EncryptData is empty.
                                    ev.Descr =  t +
                                                (ev.Info == "" ? "" : "; " + ev.Info) +
                                                (ev.EncryptData == "" ? "" : "; " + ev.EncryptData);
                                    // A failure to look up the sensor, for instance because the
                                    // object is not cached, is swallowed. The description then
                                    // simply lacks the sensor part.
                                    if (ev.SensorNumber != UInt16.MaxValue)
                                    {
                                        try
                                        {
                                            Sensor s;
                                            // An unnamed sensor is shown as "Шлейф № <number>".
                                            // Otherwise its Name is used.
                                            if (ListObjects(nameUser)[ev.ObjectID].Sensors.TryGetValue(ev.SensorNumber, out s))
                                                ev.Descr += @"; " + (s.Name == "" ? @"Шлейф № " + s.Number : s.Name);
                                        }
                                        catch (Exception) { }
                                    }
                                }
                                else
                                    ev.Descr = "Тип/код события неизвестен.";
                                // Events with unknown keys are still returned, with a fixed
                                // "unknown" description.
                                retList.Add(ev);
                            }
                        }
                    }
                    return retList;
                }
                return null;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.GetEvent(" + nameUser + ", " + request + ")");
                return null;
            }
        }
        /// <summary>
        /// Runs an event query for one object and formats the rows for one of three report kinds
        /// picked by type. Type 1 gives a summary and type 2 gives alarms filtered by subType. Type
        /// 3 gives the generic system text. Any other type returns no rows, and errors are logged
        /// and give an empty list.
        /// </summary>
        public List<EventObj> GetEventReport(string nameUser, int idObject, string request, int type = 1, int subType = 1)
        {
            try
            {
                if (HelperCommunication.GetUsers.ContainsKey(nameUser))
                {
                    var list = new List<byte>();
                    // The request is appended straight after "object_id=<id>", so it must begin
                    // with its own connector, such as " AND ...".
                    var str = @"object_id=" + idObject + request;
                    list.AddRange(Encoding.ASCII.GetBytes(str));
                    list.Add(0);
                    byte[] dataReceived = null;
                    var idClient = HelperCommunication.GetUsers[nameUser].IdClient;

                    var isReceived = _protoMscLib.MscIoCtrl(idClient, 17, list.ToArray(), ref dataReceived);
                    var retList = new List<EventObj>();
                    if (isReceived)
                    {
                        var xml = CreateXml(dataReceived);
                        if (xml != null)
                        {
                            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
                            {
                                var ev = new EventObj(node);
                                Sensor sensor = null;
                                // Events tied to a sensor trigger a one-time load of the object's
                                // clients and sensors. After that the cached object carries the
                                // sensor names.
                                if (ev.SensorNumber != UInt16.MaxValue)
                                {
                                    // An ObjectID that is not in the cached dictionary throws
                                    // here, and the whole report then comes back empty through the
                                    // handler.
                                    if (!ListObjects(nameUser)[ev.ObjectID].IsClientsAndSensorRequested)
                                        LoadClientsAndSensors(ListObjects(nameUser)[ev.ObjectID], nameUser);
                                    if (ListObjects(nameUser)[ev.ObjectID].Sensors.TryGetValue(ev.SensorNumber, out sensor))
                                    {
                                        ev.SensorName = sensor?.Name;
                                    }
                                }

                                string key = ev.Type + "_" + ev.SubType;
                                if (ListEventsSys.ContainsKey(key))
                                {
                                    // Within this switch, continue moves on to the next event
                                    // without adding the current one.
                                    switch (type)
                                    {
                                        case 1: // сводная таблица по объекту
                                            {
                                                string t = GetSensorStateDetails(ev);
                                                if (t == "")
                                                    t = ListEventsSys[key];

                                                ev.Descr = t;

                                                if (ev.SensorNumber != UInt16.MaxValue &&
                                                    sensor != null)
                                                    ev.Descr += @"; " + (sensor.Name == "" ? @"Шлейф № " + sensor.Number : sensor.Name);
                                                retList.Add(ev);
                                                break;
                                            }
                                        case 2: //тревоги и восстановления
                                            {
                                                // When the sensor state cannot be decoded, the
                                                // description falls back to "Тревога".
                                                ev.Descr = GetSensorStateDetails(ev);
                                                if (ev.Descr == "") ev.Descr = "Тревога";

                                                // The default state is the low byte of the object's
                                                // state. For example, ObjectState 0x00010004 gives
                                                // 4.
                                                byte state = (byte)(ev.ObjectState & 0xFF);

                                                // The same conditions as GetSensorStateDetails
                                                // decide when the sensor's own state byte replaces
                                                // the object's low byte.
                                                if (ev.SensorNumber != UInt16.MaxValue
                                                    && ev.DataSize == 4 && ev.Data.Length == 8
                                                    && ev.Type == 3)
                                                {
                                                    if ((ev.SubType == 1) || (ev.SubType == 2) || (ev.SubType == 96) || (ev.SubType == 97)
                                                        || (ev.SubType == 5) || (ev.SubType == 3) || (ev.SubType == 28) || (ev.SubType == 4) || (ev.SubType == 91)
                                                        || (ev.SubType == 92) || (ev.SubType == 6) || (ev.SubType == 29) || (ev.SubType == 30) || (ev.SubType == 93)
                                                        || (ev.SubType == 94))
                                                    {
                                                        try
                                                        {
                                                            string s = ev.Data.Substring(0, 2);
                                                            state = byte.Parse(s, System.Globalization.NumberStyles.HexNumber);
                                                        }
                                                        catch (Exception) { }
                                                    }
                                                }
                                                // subType picks a group of state bytes named in
                                                // ListStatusPriority. 1 takes all twelve listed
                                                // alarm states, and 2 takes 4, 5, 6, 27 and 28. 3
                                                // takes 21, 22 and 34; 4 takes 23 and 24; 5 takes 25
                                                // and 26. Any other value drops every row.
                                                switch (subType)
                                                {
                                                    // For example, state 9 ("На охране, норма") is in
                                                    // none of the lists, so the row is skipped.
                                                    case 1:
                                                        if ((state != 4) && (state != 5) && (state != 6) && (state != 27)
                                                            && (state != 28) && (state != 21) && (state != 22)
                                                            && (state != 34) && (state != 23) && (state != 24)
                                                            && (state != 25) && (state != 26)) continue;
                                                        break;
                                                    case 2:
                                                        if ((state != 4) && (state != 5) && (state != 6) && (state != 27)
                                                            && (state != 28)) continue;
                                                        break;
                                                    case 3:
                                                        if ((state != 21) && (state != 22) && (state != 34)) continue;
                                                        break;
                                                    case 4:
                                                        if ((state != 23) && (state != 24)) continue;
                                                        break;
                                                    case 5:
                                                        if ((state != 25) && (state != 26)) continue;
                                                        break;
                                                    default:
                                                        continue;
                                                }
                                                retList.Add(ev);
                                                break;
                                            }
                                        case 3: //системные события
                                            {
                                                // System-event rows carry only the generic table
                                                // text, with no sensor or info suffix.
                                                ev.Descr = ListEventsSys[key];
                                                retList.Add(ev);
                                                break;
                                            }
                                        default:
                                            continue;
                                    }
                                }
                                else
                                    ev.Descr = "Тип/код события неизвестен.";
                            }
                        }
                    }
                    return retList;
                }
                return new List<EventObj>();
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.GetEventReport(" + nameUser + ", " + idObject + ", datatime, datetime)");
                return new List<EventObj>();
            }
        }

        /// <summary>
        /// Requests a list of IDs with an empty input and the given code, and reads the reply as
        /// consecutive 4-byte integers. On a failed request it fills LastError and returns null. It
        /// also returns null when an exception is logged.
        /// </summary>
        private List<int> GetListID(int idClient, int code)
        {
            try
            {
                byte[] dataReceived = null;
                var listId = new byte[0];
                var isReceived = _protoMscLib.MscIoCtrl(idClient, code, listId, ref dataReceived);
                var list = new List<int>();
                if (isReceived)
                {
                    // BitConverter.ToInt32 throws when fewer than 4 bytes remain. A reply whose
                    // length is not a multiple of 4 therefore ends in the handler and returns
                    // null.
                    for (int i = 0; i < dataReceived.Length; i += 4)
                        list.Add(BitConverter.ToInt32(dataReceived, i));
                    return list;
                }
                LastError = @"Ошибка при запросе списка ID групп. CodeError : " + _protoMscLib.LastError.Code
                    + @";\nСообщение: " + _protoMscLib.LastError.Message + @".";
                return null;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.GetListID(" + idClient + @", " + code + ")");
                return null;
            }
        }
        /// <summary>
        /// Converts a library reply into an XmlDocument. It returns null for empty text, and it
        /// logs and returns null for malformed XML or a null array.
        /// </summary>
        private XmlDocument CreateXml(byte[] data)
        {
            try
            {
                // The text ends at the first zero byte. For bytes 3C 61 2F 3E 00 FF only the first
                // four are decoded, giving "<a/>".
                int n = 0;
                for (; n < data.Length; n++)
                    if (data[n] == 0)
                        break;
                // A reply that starts with a zero byte, or has no bytes, counts as empty.
                if (n > 0)
                {
                    var s = Encoding.Default.GetString(data, 0, n);
                    var xml = new XmlDocument();
                    xml.LoadXml(s);
                    return xml;
                }
                return null;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.CreateXml(data)");
                return null;
            }
        }
        /// <summary>
        /// Decodes the bytes before the first zero with Encoding.Default, and returns null when
        /// there are none.
        /// </summary>
        private static string GetStringFromBytes(byte[] bytes)
        {
            var n = 0;
            for (; n < bytes.Length; n++)
                if (bytes[n] == 0)
                    break;
            return n > 0 ? Encoding.Default.GetString(bytes, 0, n) : null;
        }

        /// <summary>
        /// Walks or creates a chain of folder nodes under mainFolder, one for each path element,
        /// and returns the deepest one. The alarm flag is ORed into every folder on the path, so an
        /// alarm marks each ancestor. For example, {"A","B"} under group G yields G/A/B.
        /// </summary>
        private Node CreateSubFolders(Node mainFolder, string[] subFolders, bool isAlarm)
        {
            var mF = mainFolder;
            foreach (var name in subFolders)
            {
                // Existing folders are matched by Name among the current folder's children only,
                // so equal names under different parents stay separate nodes.
                var subFolder = FindSubFolder(name, mF);
                if (subFolder == null)
                {
                    subFolder = new Node
                    {
                        Id = "sub_" + name,
                        Name = name,
                        Term = name,
                        ParentNodeId = mF.Id,
                        Group = true,
                        Text = name,
                        TextSearch = name,
                        Icon = "glyphicon glyphicon-folder-close"
                    };
                    // Folders are keyed by their Text, which here equals the path element.
                    mF.NodesSortFolders.Add(subFolder.Text, subFolder);
                }
                subFolder.IsGlobalAlarm |= isAlarm;
                mF = subFolder;
            }
            return mF;
        }
        /// <summary>
        /// Linear search of one level's folders. It returns null when no folder has the name.
        /// </summary>
        private Node FindSubFolder(string name, Node parent)
        {
            foreach (var item in parent.NodesSortFolders.Values)
            {
                if (item.Name == name) return item;
            }
            return null;
        }
        /// <summary>
        /// Builds the display tree: one top-level node per group sorted by name, with each object
        /// placed under its group or under a SubPath folder chain inside it. Objects whose Group
        /// matches no loaded group are left out. An exception is logged, the partly built tree is
        /// still numbered, and it is returned.
        /// </summary>
        private List<Node> CreateTree(string nameUser)
        {
            var nodes = new List<Node>();
            try
            {
                var groupNodes = new Dictionary<int, Node>();
                // Both reads go through the cache accessors, so an uncached user causes a server
                // load here. A null dictionary throws and ends in the handler.
                foreach (var gr in ListGroups(nameUser))
                {
                    var nodeGroup = new Node
                    {
                        Id = "gr_" + gr.Key.ToString(),
                        Name = gr.Value.Name,
                        Term = gr.Value.Name,
                        Group = true,
                        Text = gr.Value.Name,
                        TextSearch = gr.Value.Name,
                        Icon = "glyphicon glyphicon-folder-close"
                    };
                    groupNodes.Add(gr.Key, nodeGroup);
                };
                // The top-level list is fixed here. Objects are attached afterwards to these same
                // node instances.
                nodes = groupNodes.Values.OrderBy(x => x.Text).ToList();

                // Settings lines read below have the form "Key=value\r\n". The values of Address,
                // SubLabel and SubPath are taken from there.
                foreach (var ob in ListObjects(nameUser))
                {
                    Node nodeObject = null;
                    Node parentNode = null;
                    if (groupNodes.TryGetValue(ob.Value.Group, out parentNode))
                    {
                        string address = "";

                        // The Address value runs to the next "\r\n", or to the end of Settings
                        // when the line is last.
                        if (ob.Value.Settings.Contains("Address="))
                        {
                            int indexAddress = ob.Value.Settings.IndexOf("Address=");
                            int end = ob.Value.Settings.IndexOf("\r\n", indexAddress);
                            if (end < 0) end = ob.Value.Settings.Length;
                            address = ob.Value.Settings.Substring(indexAddress + 8, end - indexAddress - 8);
                        }

                        string num = "";
                        long k = 0;
                        string subLabel = "";
                        // The SubLabel prefix is 9 characters long, so "SubLabel=57\r\n" yields
                        // "57".
                        if (ob.Value.Settings.Contains("SubLabel="))
                        {
                            int indexSubLabel = ob.Value.Settings.IndexOf("SubLabel=");
                            int end = ob.Value.Settings.IndexOf("\r\n", indexSubLabel);
                            if (end < 0) end = ob.Value.Settings.Length;
                            subLabel = ob.Value.Settings.Substring(indexSubLabel + 9, end- indexSubLabel-9);
                        }

                        // k is the sort key within a folder. With no SubLabel, object number 1234
                        // gives label "1234" and k 123400. With SubLabel "57" and Partition 3, the
                        // label is "57.3" and k is 5703.
                        if ((subLabel == "") || (subLabel == "-1"))
                        {
                            num = ob.Value.Number.ToString();
                            k = (long)ob.Value.Number * 100;
                        }
                        else
                        {
                            // A SubLabel that does not parse leaves k at 0 before the partition is
                            // added.
                            long.TryParse(subLabel, out k);
                            k = k * 100 + ob.Value.Partition;
                            num = subLabel + @"." + ob.Value.Partition;
                        }

                        bool isSubPathExist = false;
                        Node subFolder = null;

                        // SubPath holds a comma-separated folder path, and the value "-1" or an
                        // empty value means none. The object is then placed directly under its
                        // group.
                        if (ob.Value.Settings.Contains("SubPath="))
                        {
                            int indexSubPath = ob.Value.Settings.IndexOf("SubPath=");
                            int end = ob.Value.Settings.IndexOf("\r\n", indexSubPath);
                            string str = ob.Value.Settings.Substring(indexSubPath + 8, end-indexSubPath-8);
                            if ((str != "") && (str != "-1"))
                            {
                                string[] subFolders = str.Split(',');
                                var state = GetState(ob.Value);
                                var fire = IsFire(ob.Value);
                                var flt = IsFault(ob.Value);
                                var alarm = IsAlarm(ob.Value);
                                var supp = IsSuppression(ob.Value);
                                // Deactivated objects and objects in technical service never raise
                                // the alarm flag, whatever their fire, alarm or suppression bits
                                // say.
                                var isGlobalAlarm = state != StateObject.Deactivation && state != StateObject.Technical && (fire || alarm || supp);
                                // The alarm is passed down so that every folder on the path is
                                // marked. The group is marked on the next line.
                                subFolder = CreateSubFolders(parentNode, subFolders, isGlobalAlarm);
                                parentNode.IsGlobalAlarm |= isGlobalAlarm;

                                nodeObject = new Node
                                {
                                    Id = ob.Key.ToString(),
                                    Term = @"[" + num + @"] - " + ob.Value.Name,
                                    ParentNodeId = subFolder.Id,
                                    ObjectsID = ob.Key,
                                    Group = false,
                                    Number = ob.Value.Number,
                                    IsFire = fire,
                                    IsFault = flt,
                                    IsAlarm = alarm,
                                    StateObj = state,
                                    IsSuppression = supp,
                                    Partition = ob.Value.Partition,
                                    Name = ob.Value.Name,
                                    Address = address,
                                    CanMove = ob.Value.CanMove,
                                    Text = @"[" + num + @"] - " + ob.Value.Name,
                                    TextSearch = @"\[" + num + @"\] - " + ob.Value.Name,
                                    Dbl = true,
                                    KeyForList = k
                                };

                                nodeObject.IsGlobalAlarm = isGlobalAlarm;
                                if (nodeObject.CanMove == 2)
                                    nodeObject.Icon = @"glyphicon glyphicon-user";
                                else
                                    nodeObject.Icon = @"glyphicon glyphicon-home";
                                // Objects are keyed by k, so the folder orders them by the numeric
                                // label rather than by name.
                                subFolder.NodesSortObjects.Add(k, nodeObject);

                                isSubPathExist = true;
                            }
                        }

                        // Objects without a usable SubPath get the same node built with the group
                        // as parent, and the same alarm rules apply.
                        if (!isSubPathExist)
                        {
                            nodeObject = new Node
                            {
                                Id = ob.Key.ToString(),
                                Term = @"[" + num + @"] - " + ob.Value.Name,
                                ParentNodeId = parentNode.Id,
                                ObjectsID = ob.Key,
                                Group = false,
                                Number = ob.Value.Number,
                                IsFire = IsFire(ob.Value),
                                IsFault = IsFault(ob.Value),
                                IsAlarm = IsAlarm(ob.Value),
                                StateObj = GetState(ob.Value),
                                IsSuppression = IsSuppression(ob.Value),
                                Partition = ob.Value.Partition,
                                Name = ob.Value.Name,
                                Address = address,
                                CanMove = ob.Value.CanMove,
                                Text = @"[" + num + @"] - " + ob.Value.Name,
                                TextSearch = @"\[" + num + @"\] - " + ob.Value.Name,
                                Dbl = true,
                                KeyForList = k
                            };

                            nodeObject.IsGlobalAlarm = nodeObject.StateObj != StateObject.Deactivation && nodeObject.StateObj != StateObject.Technical &&
                                                  (nodeObject.IsFire || nodeObject.IsAlarm || nodeObject.IsSuppression);
                            if (nodeObject.CanMove == 2)
                                nodeObject.Icon = @"glyphicon glyphicon-user";
                            else
                                nodeObject.Icon = @"glyphicon glyphicon-home";
                            // A group stays marked once any of its objects raises an alarm.
                            parentNode.IsGlobalAlarm = parentNode.IsGlobalAlarm || nodeObject.IsGlobalAlarm;
                            parentNode.NodesSortObjects.Add(k, nodeObject);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.CreateTree(" + nameUser + @")");
            }
            // Runs after the catch as well, so a partial tree still gets numbered.
            SetStateForNodes(nodes, -1);
            return nodes;
        }
        /// <summary>
        /// Numbers the nodes depth-first and returns the last number used. For example, with
        /// top-level nodes A(children B, C) and D and a start of -1, A gets "0", B "1", C "2" and D
        /// "3". B and C get parent "0", while A and D get "-1".
        /// </summary>
        private int SetStateForNodes(List<Node> nodes, int inc)
        {
            int parent = inc;
            foreach (var no in nodes)
            {
                // This overwrites any ParentNodeId set while building the tree, for every node
                // reached through Nodes.
                no.ParentNodeId = parent.ToString();
                inc++;
                no.IdNode = inc.ToString();
                // Alarm nodes get an extra CSS class on the icon. Object nodes also have their
                // text wrapped in a span, so Text contains HTML from here on.
                if (no.IsGlobalAlarm)
                {
                    if (no.Group)
                    {
                        no.Icon = no.Icon + @" node-warning";
                    }
                    else
                    {
                        no.Icon = no.Icon + @" node-warning";
                        no.Text = "<span class = 'node-warning'>" + no.Text + "</span>";
                    }
                }

                // The recursion returns the highest number used in the subtree, so numbering
                // continues after it for the next sibling.
                if (no.Nodes.Count > 0)
                    inc = SetStateForNodes(no.Nodes, inc);
            }

            return inc;
        }

        // For States
        public StateObject GetState(MyObject obj)
        {
            // бит тех обл
            if (((obj.State >> 31) & 0x1) == 1)
                return StateObject.Technical;
            // бит 29 - деактивация
            if (((obj.State >> 29) & 0x1) == 1) return StateObject.Deactivation;
            // бит 16  - в охране
            if (((obj.State >> 16) & 0x1) == 1) return StateObject.Arm;
            // The bits are tested in order 31, 29, 16, so an object with both the technical bit
            // and the armed bit set is reported as Technical. With none of the three set, it is
            // Disarm.
            return StateObject.Disarm;
        }
        /// <summary>
        /// True when bit 15 of State is set. For example, State 0x8000 gives true.
        /// </summary>
        public bool IsSuppression(MyObject obj)
        {
            if (((obj.State >> 15) & 0x1) == 1) return true;
            return false;
        }
        /// <summary>
        /// Checks only the low byte of State. The values 12, 30 and 31 are the fire states in
        /// ListStatusPriority. For example, State 0x1001E has low byte 30 and gives true.
        /// </summary>
        public bool IsFire(MyObject obj)
        {
            long state = obj.State & 0xFF;
            if (state == 30 || state == 31 || state == 12)
                return true;
            return false;
        }
        /// <summary>
        /// True when any of bits 8 to 11 or bit 27 of State is set. For example, State 0x200 sets
        /// bit 9 and gives true.
        /// </summary>
        public bool IsFault(MyObject obj)
        {
            if (((obj.State >> 8) & 0x1) == 1 || ((obj.State >> 9) & 0x1) == 1 ||
                ((obj.State >> 10) & 0x1) == 1 || ((obj.State >> 11) & 0x1) == 1 ||
                ((obj.State >> 27) & 0x1) == 1) 
                return true;
            return false;
        }
        /// <summary>
        /// True when bit 18 or bit 23 of State is set together with bit 21 of DynamicState, or when
        /// the low byte of State is one of the listed state values.
        /// </summary>
        public bool IsAlarm(MyObject obj)
        {
            long state = obj.State & 0xFF;
            // Without bit 21 in DynamicState, bits 18 and 23 alone do not decide the result, and
            // the low-byte check below still runs.
            if (((obj.State >> 18) & 0x1) == 1 || ((obj.State >> 23) & 0x1) == 1)
            {
                if (((obj.DynamicState >> 21) & 0x1) == 1)
                    return true;
            }
            // For example, low byte 4 ("Тревога") or 35 returns true, while 3 ("Норма") or 9 falls
            // through to false.
            switch (state)
            {
                case 4:
                case 5:
                case 6:
                case 7:
                case 10:
                case 11:
                case 12:
                case 17:
                case 20:
                case 21:
                case 23:
                case 25:
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                case 34:
                case 35:
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the user's tree as camel-cased JSON, filtered by a case-insensitive search mask.
        /// Errors, including a null mask, are logged and give an empty string.
        /// </summary>
        public string GetTreeJson(string nameUser, string mask)
        {
            try
            {
                // Only the mask is lowercased here. SetVisibleStatus lowercases the node text
                // before each comparison.
                mask = mask.ToLower();
                var nodes = ListNode(nameUser);
                var retNode = new List<Node>();
                // An empty mask returns the cached nodes unfiltered. A non-empty mask builds
                // filtered clones, so the cached tree stays unchanged.
                if (mask != "")
                {
                    foreach (var node in nodes)
                    {
                        var visNode = SetVisibleStatus(node, mask);
                        if (visNode != null)
                        {
                            // Top-level groups that pass the filter are sent expanded, so that
                            // matches are visible.
                            visNode.State = new State
                            {
                                Expanded = (mask != "")
                            };
                            retNode.Add(visNode);
                        }
                    }
                } else
                {
                    retNode = nodes;
                }
                // CamelCasePropertyNamesContractResolver turns C# property names such as IdNode
                // into idNode.
                var json = JsonConvert.SerializeObject(retNode, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
                // Removes empty child arrays from the text. For example, {"id":"5","nodes":[]}
                // becomes {"id":"5"}.
                return json.Replace(@",""nodes"":[]", "");
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.GetTreeJson(" + nameUser + @")");
                return "";
            }
        }
        /// <summary>
        /// Returns a filtered clone of node, or null when nothing in it matches. Object nodes match
        /// when their TextSearch or Address contains the mask. Group nodes survive only when at
        /// least one descendant matches.
        /// </summary>
        private Node SetVisibleStatus(Node node, string mask)
        {
            // Works on a clone, so the cached nodes are never changed. Surviving children are
            // added to the clone's own collections.
            var retNode = node.Clone();
            if (node.Nodes.Count > 0)
            {
                foreach (var no in node.Nodes)
                {
                    var n = SetVisibleStatus(no, mask);
                    if (n != null)
                    {
                        // Surviving folders are re-added by Text and surviving objects by
                        // KeyForList, the same keys CreateTree used.
                        if (n.Group)
                        {
                            n.State = new State
                            {
                                Expanded = (mask != "")
                            };
                            retNode.NodesSortFolders.Add(n.Text, n);
                        }
                        else
                        {
                            retNode.NodesSortObjects.Add(n.KeyForList, n);
                        }
                    }
                }
            }
            // An object node that matches is kept even when it has no children.
            if (!node.Group)
            {
                if (node.TextSearch.ToLower().Contains(mask) || node.Address.ToLower().Contains(mask))
                    return retNode;
            }
            // A group with no surviving descendants is dropped, and so is an object node that did
            // not match.
            if (retNode.Nodes.Count == 0)
                return null;
            return retNode;
        }

        /// <summary>
        /// Reads queued event texts for one client until the library returns "QueueEmpty". Each
        /// text read adds one level of recursion.
        /// </summary>
        private void GetAllEvent(int idClient, List<string> listEvent)
        {
            var oneEvent = _protoMscLib.MscReadEvent(idClient);
            if (oneEvent != @"QueueEmpty")
            {
                listEvent.Add(oneEvent);
                GetAllEvent(idClient, listEvent);
            }
        }

        /// <summary>
        /// Drains the client's event queue and applies each event to the cached objects: it updates
        /// state, records who took a capture action and keeps a short list of recent events. It
        /// then rebuilds the tree. It returns true when at least one event was read, and false when
        /// none were or when an exception was logged.
        /// </summary>
        public bool ReadEvent(int idClient)
        {
            try
            {
                var ls = new List<string>();
                // The whole queue is read before any event is applied.
                GetAllEvent(idClient, ls);
                if (ls.Count != 0)
                {
                    foreach (var snd in ls)
                    {
                        var xml = new XmlDocument();
                        // Each queued text must be a whole XML document whose root's child nodes
                        // are events. A malformed text throws and stops processing of the
                        // remaining texts.
                        xml.LoadXml(snd);
                        foreach (XmlNode node in xml.DocumentElement.ChildNodes)
                        {
                            var ev = new EventObj(node);
                            MyObject obj;
                            // Events for objects that are not in the user's cache are ignored.
                            if (ListObjects(HelperCommunication.GetUsersAlt[idClient]).ContainsKey(ev.ObjectID) &&
                                ListObjects(HelperCommunication.GetUsersAlt[idClient]).TryGetValue(ev.ObjectID, out obj))
                            {
                                // Every event except key "2_23" copies its object state and change
                                // mask onto the cached object.
                                if (!((ev.Type == 2) && (ev.SubType == 23)))
                                {
                                    obj.State = ev.ObjectState;
                                    obj.StateMask = ev.ObjectStateChange;
                                }

                                // The recent-event list is kept only for objects whose
                                // IsLastEventRequested flag is set. The type and subtype filter
                                // below is the same one GetEvent(nameUser, idObject) sends to the
                                // server.
                                if (obj.IsLastEventRequested)
                                {
                                    if (
                                        ((ev.Type == 2) && ((ev.SubType == 13) || (ev.SubType == 14) || (ev.SubType == 16) ||
                                                            (ev.SubType == 22) || (ev.SubType == 23) || (ev.SubType == 24) ||
                                                            (ev.SubType == 25) || (ev.SubType == 26))) ||
                                        ((ev.Type == 3) && ((ev.SubType == 1) || (ev.SubType == 2) || (ev.SubType == 3) ||
                                                            (ev.SubType == 4) || (ev.SubType == 5) || (ev.SubType == 6) ||
                                                            (ev.SubType == 13) || (ev.SubType == 14) || (ev.SubType == 15) ||
                                                            (ev.SubType == 16) || (ev.SubType == 25) || (ev.SubType == 28) ||
                                                            (ev.SubType == 29) || (ev.SubType == 30) || (ev.SubType == 31) ||
                                                            (ev.SubType == 91) || (ev.SubType == 92) || (ev.SubType == 93) ||
                                                            (ev.SubType == 94)))
                                        )
                                    {
                                        string str = GetSensorStateDetails(ev);
                                        string key = ev.Type + "_" + ev.SubType;
                                        if (str == "")
                                            str = ListEventsSys[key];
                                        ev.Descr = str + 
                                                            (ev.Info == "" ? "" : "; " + ev.Info) + 
                                                            (ev.EncryptData == "" ? "" : "; " + ev.EncryptData);
                                        // These subtypes are checked without regard to Type, so
                                        // matching events of type 2 or 3 both update the capture
                                        // time and the "who=" line.
                                        if ((ev.SubType == 13) || (ev.SubType == 14) || (ev.SubType == 25) || (ev.SubType == 31))
                                        {
                                            string s;
                                            s = ev.EncryptData;
                                            s = s.Replace("\0", "");

                                            obj.CaptureDateTime = ev.DateTime;
                                            // The old "who=" line is removed together with its
                                            // "\r\n" before the new one is appended. For example,
                                            // "a=1\r\nwho=X\r\n" becomes "a=1\r\nwho=Y\r\n".
                                            if (obj.Settings.Contains("who="))
                                            {
                                                int indexOf = obj.Settings.IndexOf("who=");
                                                int end = obj.Settings.IndexOf("\r\n", indexOf);
                                                obj.Settings = obj.Settings.Remove(indexOf, end - indexOf + 2);

                                                obj.Settings = obj.Settings + "who=" + s + "\r\n";
                                            }
                                            else
                                                obj.Settings = obj.Settings + "who=" + s + "\r\n";
                                        }
                                        // Sensor names come from the object's Sensors dictionary
                                        // as it is now, so unnamed or not-yet-loaded sensors add
                                        // nothing or a numbered label.
                                        if (ev.SensorNumber != UInt16.MaxValue)
                                        {
                                            Sensor s;
                                            if (obj.Sensors.TryGetValue(ev.SensorNumber, out s))
                                                ev.Descr += "; " + (s.Name == "" ? @"Шлейф № " + s.Number : s.Name);
                                        }

                                        // The newest event goes first. Building a new list
                                        // replaces the reference rather than changing the old list
                                        // in place.
                                        var newList = new List<EventObj>();
                                        newList.Add(ev);
                                        newList.AddRange(obj.ListLastEvents);
                                        obj.ListLastEvents = newList;
                                        // Removing index 10 drops the oldest entry once the list
                                        // reaches eleven, which keeps ten events.
                                        if (obj.ListLastEvents.Count > 10)
                                            obj.ListLastEvents.RemoveAt(10);
                                    }
                                }
                            }
                        }
                    }
                    // The tree is rebuilt once after all queued events have been applied, not once
                    // per event.
                    var nodes = CreateTree(HelperCommunication.GetUsersAlt[idClient]);
                    HttpRuntime.Cache.Insert(HelperCommunication.GetUsersAlt[idClient] + "|ListNode", nodes, null,
                        Cache.NoAbsoluteExpiration, new TimeSpan(0, 10, 0), CacheItemPriority.Normal, null);
                    return true;
                }
                // An empty queue returns false and leaves the cached tree as it was.
                return false;
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, @"Manager.ReadEvent(" + idClient + @")");
                return false;
            }
        }
        #endregion
    }
}
