using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;

namespace WebPAv2.Hubs
{
    /// <summary>
    /// Уведомления страниц кабинета: addMessage("1") - прочитаны новые события, addMessage("2") - сервер
    /// изменил объект или группу. Соединение записывается за пользователем в HelperCommunication.GetUsersSignalR.
    /// </summary>
    [Authorize]
    public class ObjectHub : Hub
    {
        public override Task OnConnected()
        {
            HelperCommunication.GetUsersSignalR[Context.ConnectionId] = Context.User.Identity.Name;
            return base.OnConnected();
        }

        public override Task OnReconnected()
        {
            HelperCommunication.GetUsersSignalR[Context.ConnectionId] = Context.User.Identity.Name;
            return base.OnReconnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            string name;
            HelperCommunication.GetUsersSignalR.TryRemove(Context.ConnectionId, out name);
            return base.OnDisconnected(stopCalled);
        }
    }
}
