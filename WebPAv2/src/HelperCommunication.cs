using System;
using System.Collections.Concurrent;
using System.Configuration;
using NLog;
using SolteRex;
using WebPAv2.Help;
using WebPAv2.Models;

namespace WebPAv2
{
    /// <summary>
    /// Общее для всего кабинета: канал к серверу ПЦН, пользователи и их клиенты сервера, менеджер данных,
    /// журнал, настройки оформления.
    /// </summary>
    public static class HelperCommunication
    {
        static readonly ProtoMscLib _protoMscLib = new ProtoMscLib();
        static readonly Lazy<Manager> _manager = new Lazy<Manager>(() => new Manager());
        static readonly Lazy<SettingsModel> _settings = new Lazy<SettingsModel>(SettingsModel.Load);
        static readonly Logger _logger = LogManager.GetLogger("WebPAv2");

        /// <summary>
        /// Простой, после которого пользователь считается отключенным (IdleTimeoutMinutes в Web.config)
        /// </summary>
        static readonly TimeSpan IdleTimeout = TimeSpan.FromMinutes(int.Parse(ConfigurationManager.AppSettings["IdleTimeoutMinutes"]));

        /// <summary>
        /// Сообщение для следующего показа страницы входа
        /// </summary>
        public static string ErrorLogin { get; set; } = "";

        /// <summary>
        /// Пользователи по имени (web api: имя + "_api")
        /// </summary>
        public static ConcurrentDictionary<string, User> GetUsers { get; } = new ConcurrentDictionary<string, User>();

        /// <summary>
        /// Имя пользователя по номеру его клиента на сервере ПЦН
        /// </summary>
        public static ConcurrentDictionary<int, string> GetUsersAlt { get; } = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// Сеансы web api по guid, выданному при входе
        /// </summary>
        public static ConcurrentDictionary<string, UserApi> GetUsersApi { get; } = new ConcurrentDictionary<string, UserApi>();

        /// <summary>
        /// Имя пользователя по id соединения SignalR
        /// </summary>
        public static ConcurrentDictionary<string, string> GetUsersSignalR { get; } = new ConcurrentDictionary<string, string>();

        public static SettingsModel Settings => _settings.Value;

        /// <summary>
        /// Канал к серверу ПЦН (адрес и порт - PcnHost, PcnPort в Web.config). Закрытый канал открывается
        /// заново; клиенты прежнего канала на сервере пропали, поэтому пользователи входят заново.
        /// </summary>
        public static ProtoMscLib GetProtoMscLib()
        {
            lock (_protoMscLib)
            {
                if (!_protoMscLib.IsOpened &&
                    _protoMscLib.Open(ConfigurationManager.AppSettings["PcnHost"], int.Parse(ConfigurationManager.AppSettings["PcnPort"])))
                {
                    GetUsers.Clear();
                    GetUsersAlt.Clear();
                    GetUsersApi.Clear();
                }
            }
            return _protoMscLib;
        }

        public static Manager GetManager() => _manager.Value;

        public static Logger GetLogger() => _logger;

        /// <summary>
        /// Пользователь вошел и не простаивал дольше IdleTimeout
        /// </summary>
        public static bool IsConnect(string name)
        {
            User user;
            return GetUsers.TryGetValue(name, out user) && DateTime.Now - user.LastActivity < IdleTimeout;
        }
    }
}
