using System.Collections.Generic;
using System.Linq;
using WebPAv2.Help;

namespace WebPAv2.Models
{
    /// <summary>
    /// Карточка объекта: вкладки событий (1), контактных лиц (2) и шлейфов (3), результат последней команды
    /// </summary>
    public class ModalModel
    {
        public string ActiveTab { get; set; }

        /// <summary>
        /// Выбранная строка в списке контактных лиц
        /// </summary>
        public string SelecteRow { get; set; }

        public string RezultInfo { get; set; }

        /// <summary>
        /// Маска фильтра дерева, с которой открыта карточка
        /// </summary>
        public string Mask { get; set; }

        public MyObject Object { get; set; }

        public ObjectsInfoMin Info { get; set; }

        public StateObject State { get; set; }

        public List<Client> Clients { get; set; }

        public List<Sensor> Sensors { get; set; }

        public List<EventObj> ListEvents { get; set; }

        public void InitModalModel(MyObject obj)
        {
            Object = obj;
            Info = new ObjectsInfoMin();
            Info.InitObjectsInfoMin(obj);
            State = HelperCommunication.GetManager().GetState(obj);
            Clients = obj.Clients.Values.OrderBy(c => c.Number).ToList();
            Sensors = obj.Sensors.Values.OrderBy(s => s.Number).ToList();
        }
    }
}
