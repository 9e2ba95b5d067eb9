using System;

namespace SolteRex
{
    /// <summary>
    /// Тип модуля: с ним модуль пишет в журнал трассировки.
    /// </summary>
    public enum ModuleTyp
    {
        DeviceConnectManagerUsbVirtCom,
        DeviceConnectManagerPcn,
        ProtoDrasaren,
        DeviceConnect,
        LinkSerial,
        LinkModem,
        LinkTcp,
        LinkPcn,
        LinkHid
    }

    /// <summary>
    /// Уровень сообщения трассировки. Код называет одни уровни двумя именами (Warn/Warning, ERR/Error).
    /// </summary>
    public enum DebugLevel
    {
        Normal,
        Warn,
        Warning = Warn,
        Error,
        ERR = Error,
        HIGH
    }

    public enum ModuleErrorCode
    {
        None,       // ошибки не было
        Exception
    }

    /// <summary>
    /// Последняя ошибка модуля: код и текст, который показывают пользователю.
    /// </summary>
    public class ModuleError
    {
        public ModuleErrorCode Code { get; }
        public string Message { get; }

        public ModuleError(ModuleErrorCode code, string message)
        {
            Code = code;
            Message = message;
        }
    }

    /// <summary>
    /// Базовый класс модуля: имя для журнала трассировки и последняя ошибка.
    /// </summary>
    public class ModuleBase
    {
        public ModuleTyp Typ { get; }
        public string Name { get; }

        public ModuleError LastError { get; set; }

        public ModuleBase(ModuleTyp typ, string name)
        {
            Typ = typ;
            Name = name;
            LastError = new ModuleError(ModuleErrorCode.None, "");
        }

        protected void trace_NOTIFY(string s)
        {
            Program.TraceMod(DebugLevel.Normal, Name, s);
        }

        protected void trace_ERROR(string s)
        {
            Program.TraceMod(DebugLevel.Error, Name, s);
        }
    }
}
