using System;
using System.Collections.Generic;
using WebPAv2.Help;

namespace WebPAv2.Models
{
    /// <summary>
    /// Отчет: тип (1 - состояние охраны, 2 - тревоги, 3 - проверка КТС), подтип, период и объекты с событиями
    /// </summary>
    public class ReportModel
    {
        public string NameReport { get; set; }

        public int Type { get; set; }

        public int SubType { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public List<ObjectsInfoMin> ListObjectsInfo { get; set; } = new List<ObjectsInfoMin>();
    }
}
