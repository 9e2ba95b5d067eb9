/*
 * Serves the authenticated pages and AJAX endpoints for monitored objects: the object tree, an
 * object's detail modal, owner editing, arm and disarm commands, event refresh, reports and site
 * settings. Every action reads or changes state held on HelperCommunication and the per-user
 * manager it returns, keyed by User.Identity.Name. Most actions first require that the ProtoMscLib
 * channel is open and that the user is connected. When that check fails, the action sets
 * ErrorLogin to the inactivity message if the user is still listed in GetUsers, then page actions
 * redirect to Account/Logout, AJAX actions return 403, and Update returns null. Upload writes the
 * posted logo to a logo_tmp.png file, and SaveSettings copies a logo_tmp.png into logo.png.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.SignalR;
using WebPAv2.Help;
using WebPAv2.Hubs;
using WebPAv2.Models;

namespace WebPAv2.Controllers
{
    /// <summary>
    /// Every action requires a signed-in user, except About and Contact, which are marked
    /// AllowAnonymous. The signed-in name is the key for every per-user lookup on
    /// HelperCommunication and the manager.
    /// </summary>
    [Authorize]
    public class HomeController : Controller
    {
        /// <summary>
        /// Both branches end in a redirect to Account/Logout, so this action never renders a view.
        /// Only ErrorLogin changes between the branches, and that changes the message the user sees
        /// after logout.
        /// </summary>
        public ActionResult Index()
        {
            // This is the shared guard used by the actions below: the library channel must be open
            // and the user must be connected. Comparing the && result with true gives the same
            // value as the && alone.
            if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
            {
                HelperCommunication.ErrorLogin = "Нет доступа.";
                return RedirectToAction("Logout", "Account");
            }
            else
            {
                // The inactivity message is set only for a user that GetUsers still lists but that
                // is no longer connected. A user missing from GetUsers is redirected with
                // ErrorLogin left as it was.
                if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                {
                    HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                }
                return RedirectToAction("Logout", "Account");
            }
        }

        /// <summary>
        /// Действие: Нет доступа.
        /// </summary>
        /// <returns>Код и представление страницы</returns>
        [AllowAnonymous]
        public ActionResult About()
        {
            // This action needs no login and makes no connection check; it always sets the
            // no-access message and logs the user out.
            HelperCommunication.ErrorLogin = "Нет доступа.";
            return RedirectToAction("Logout", "Account");
        }

        /// <summary>
        /// Действие: Нет доступа.
        /// </summary>
        /// <returns>Код и представление страницы</returns>
        [AllowAnonymous]
        public ActionResult Contact()
        {
            // This action works the same way as About: no login is needed, the no-access message
            // is set and the user is sent to logout.
            HelperCommunication.ErrorLogin = "Нет доступа.";
            return RedirectToAction("Logout", "Account");
        }

        /// <summary>
        /// Действие: Объекты.
        /// </summary>
        /// <returns>Код и представление страницы</returns>
        public ActionResult Objects()
        {
            // When the user is connected, the full Objects page is rendered with the shared
            // Settings object as its model; otherwise the user is logged out.
            if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
            {
                return View(HelperCommunication.Settings);
            }
            else
            {
                if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                {
                    HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                }
                return RedirectToAction("Logout", "Account");
            }
            
        }

        /// <summary>
        /// Действие: Отчеты.
        /// </summary>
        /// <returns>Код и представление страницы</returns>
        public ActionResult Reports()
        {
            // Same guard and model as Objects, but the Reports view is rendered.
            if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
            {
                return View(HelperCommunication.Settings);
            }
            else
            {
                if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                {
                    HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                }
                return RedirectToAction("Logout", "Account");
            }
        }

        /// <summary>
        /// Действие: Нет доступа.
        /// </summary>
        /// <returns>Код и представление страницы</returns>
        public ActionResult Services()
        {
            // This action has the same outcome as Index: a connected user gets the no-access
            // message, and every path redirects to logout.
            if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
            {
                HelperCommunication.ErrorLogin = "Нет доступа.";
                return RedirectToAction("Logout", "Account");
            }
            else
            {
                if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                {
                    HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                }
                return RedirectToAction("Logout", "Account");
            }
        }

        /// <summary>
        /// Действие: Нет доступа.
        /// </summary>
        /// <returns>Код и представление страницы</returns>
        public ActionResult Payment()
        {
            // Same behaviour as Services and Index: every path redirects to logout.
            if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
            {
                HelperCommunication.ErrorLogin = "Нет доступа.";
                return RedirectToAction("Logout", "Account");
            }
            else
            {
                if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                {
                    HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                }
                return RedirectToAction("Logout", "Account");
            }
        }

        /// <summary>
        /// Метод получения списка объектов
        /// </summary>
        /// <param name="id">Идентификатор группы объектов</param>
        /// <param name="idGroup">Идентификатор группы</param>
        /// <returns>Код и представление списка объектов</returns>
        public ActionResult ShowObjects(string id, string idGroup)
        {
            // Any exception is logged with both ids and returned as plain, HTML-encoded text in a
            // normal response, so the client receives the error as page content rather than as an
            // error status.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // These are the user's top-level tree nodes. Their Nodes lists hold the
                    // children that this action returns.
                    List<Node> source = HelperCommunication.GetManager().ListNode(User.Identity.Name);
                    List<Node> result = new List<Node>();

                    // An empty idGroup searches only the top level and returns the matching node's
                    // children. A null idGroup is not equal to "", so it takes the recursive
                    // SearchNodes path.
                    if (idGroup == "")
                    {
                        foreach (Node value in source)
                        {
                            if (value.IdNode == id)
                            {
                                // result now refers to the matched node's own Nodes list, so the
                                // view model shares that list. If no top-level node matches,
                                // result stays the new empty list and the view gets no rows.
                                result = value.Nodes;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // SearchNodes fills result in place; its bool return value is not needed
                        // here.
                        SearchNodes(source, result, id, idGroup);
                    }
                    // The list found above is wrapped in ObjectModel because the partial view
                    // expects that model.
                    ObjectModel objects = new ObjectModel();
                    objects.ListNode = result;
                    return PartialView(objects);
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    // AJAX callers get 403 instead of a redirect, so the page script can react to
                    // the lost session.
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, "HomeController.ShowObjects(" + id + ", " + idGroup + ")");
                return Content("id - " + HttpUtility.HtmlEncode(id) + ". Error - " + HttpUtility.HtmlEncode(ex.Message));
            }
        }

        /// <summary>
        /// Depth-first search that appends into the caller's result list. On a match, a group node
        /// contributes its children, and any other node contributes its whole sibling list, itself
        /// included. Example: top level [A(group: B, C(group: D))]. Searching for C checks A (no
        /// match), descends into [B, C], finds C and adds D; result then has one entry, so true is
        /// returned up the stack. Searching for D adds [D], the list D belongs to. Each node's
        /// Nodes must be non-null, because every node that produces no result is descended into.
        /// </summary>
        private bool SearchNodes(List<Node> source, List<Node> result, string id, string idGroup)
        {
            foreach (Node value in source)
            {
                if (value.IdNode == id)
                {
                    if (value.Group == true)
                    {
                        result.AddRange(value.Nodes);
                    }
                    else
                    {
                        result.AddRange(source);
                    }
                }

                // This check runs after every node, not only after a match. The search stops as
                // soon as anything has been collected; otherwise it goes into this node's children
                // before trying the next sibling. A matched group with no children leaves result
                // empty, so the search continues.
                if (result.Count != 0)
                    return true;
                else
                    if (this.SearchNodes(value.Nodes, result, id, idGroup))
                        return true;
            }
            // No node in this subtree produced any result.
            return false;
        }

        /// <summary>
        /// Метод проверки состояния объекта
        /// </summary>
        /// <param name="tmpID">Идентификатор объекта</param>
        /// <returns>Если объект в состоянии "Норма" - false, иначе true</returns>
        private bool CheckError(int tmpID)
        {
            try
            {
                // The object is looked up twice by id in the user's ListObjects. A State of 0 or
                // 65536 (1 << 16, the bit that ShowReport's state report tests) gives false, and
                // any other value gives true.
                return !((HelperCommunication.GetManager().ListObjects(User.Identity.Name)[tmpID].State == 0) ||
                         (HelperCommunication.GetManager().ListObjects(User.Identity.Name)[tmpID].State == 65536));
            }
            catch (Exception ex)
            {
                // An unknown id throws on the dictionary indexer and is logged here; the method
                // then returns false, the same result as a normal state.
                HelperCommunication.GetLogger().Error(ex, "HomeController.CheckError(" + tmpID.ToString() + ")");
                return false;
            }

        }

        /// <summary>
        /// Метод получения списка событий
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <param name="tab">Активная вкладка</param>
        /// <param name="selectedRow">Активная строка</param>
        /// <param name="rezultText">Результат</param>
        /// <param name="mask">Маска фильтрации</param>
        /// <returns>Код и представление списка событий</returns>
        public ActionResult ShowModal(string id, string tab, string selectedRow, string rezultText, string mask)
        {
            // Errors, including a non-numeric id, are logged and returned as HTML-encoded text
            // inside a normal response.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // Any id other than the empty string passes this test, null included.
                    // Convert.ToInt32 turns null into 0 and throws FormatException on text that is
                    // not a number; the catch below then reports the error.
                    if ((id != "") || (id == null))
                    {
                        int tmpID = Convert.ToInt32(id);

                        // Ids that are not in the user's object dictionary get a "no data" text
                        // instead of the modal.
                        if (HelperCommunication.GetManager().ListObjects(User.Identity.Name).ContainsKey(tmpID) == true)
                        {
                            MyObject tmpObj = HelperCommunication.GetManager().ListObjects(User.Identity.Name)[tmpID];

                            // Clients and sensors are loaded on demand, only while the object's
                            // flag is false, so repeated opens of the modal can reuse what an
                            // earlier request loaded.
                            if (tmpObj.IsClientsAndSensorRequested == false)
                                HelperCommunication.GetManager().LoadClientsAndSensors(tmpObj, User.Identity.Name);

                            ModalModel modalModel = new ModalModel();

                            // Null request values fall back to defaults: tab "1", row "0", and
                            // empty strings for the result text and the mask.
                            modalModel.ActiveTab = (tab == null) ? "1" : tab;
                            modalModel.SelecteRow = (selectedRow == null) ? "0" : selectedRow;
                            modalModel.RezultInfo = (rezultText == null) ? "" : rezultText;
                            modalModel.Mask = (mask == null) ? "" : mask;
                            // The object's data is copied into the model after the view-state
                            // fields above are set.
                            modalModel.InitModalModel(tmpObj);

                            // The last events are fetched from the server only once per cached
                            // object and then kept on it. Later opens of the modal show the same
                            // list until something sets IsLastEventRequested back to false.
                            if (tmpObj.IsLastEventRequested == false)
                            {
                                tmpObj.ListLastEvents = HelperCommunication.GetManager().GetEvent(User.Identity.Name, tmpID);
                                tmpObj.IsLastEventRequested = true;
                            }
                            modalModel.ListEvents = tmpObj.ListLastEvents;
                            return PartialView(modalModel);
                        }
                        else
                            return Content("Для id - " + HttpUtility.HtmlEncode(id) + ". Нет данных");
                    }
                    else
                        return Content("Не передан id объекта.");
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                // The log records only the id; tab, row, text and mask are not included.
                HelperCommunication.GetLogger().Error(ex, "HomeController.ShowModal(" + id + ")");
                return Content("id - " + HttpUtility.HtmlEncode(id) + ". Error - " + HttpUtility.HtmlEncode(ex.Message));
            }
        }

        /// <summary>
        /// Метод сохранения данных владельца объекта
        /// </summary>
        /// <param name="clientInfo">Владелец обхекта</param>
        /// <returns>Код и представление просмотра сообщения</returns>
        public ActionResult SaveDataClient(Client clientInfo)
        {
            // An exception is logged with both ids and answered with a fixed "not saved" text; the
            // exception message is not sent to the client.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // An id of 0 for either the object or the client counts as missing input.
                    // Model binding gives 0 when a field is absent.
                    if ((clientInfo.ObjectID != 0) && (clientInfo.ID != 0))
                    {
                        MyObject tmpObj;
                        Client tmpClient;
                        // Both lookups must succeed: the object in the user's cache, then the
                        // client inside that object's Clients dictionary.
                        if (HelperCommunication.GetManager().ListObjects(User.Identity.Name).TryGetValue(clientInfo.ObjectID, out tmpObj) &&
                            tmpObj.Clients.TryGetValue(clientInfo.ID, out tmpClient))
                        {
                            // The posted fields are copied onto the cached Client before the
                            // server call. If SetObjectClient then fails, the in-memory copy still
                            // holds the new values.
                            tmpClient.Name = clientInfo.Name;
                            tmpClient.Post = clientInfo.Post;
                            tmpClient.Address = clientInfo.Address;
                            tmpClient.Phone1 = clientInfo.Phone1;
                            tmpClient.Phone2 = clientInfo.Phone2;
                            tmpClient.Email = clientInfo.Email;
                            tmpClient.Comment = clientInfo.Comment;

                            // The user's IdClient from GetUsers identifies who is saving. A user
                            // missing from GetUsers falls through to "operation not completed".
                            if (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true)
                            {
                                // "Saved" is returned only when the manager reports success.
                                if (HelperCommunication.GetManager().SetObjectClient(HelperCommunication.GetUsers[User.Identity.Name].IdClient, tmpClient))
                                    return Content("Данные сохранены.");
                            }

                        }
                        // This text is returned when the object or client is not found, when the
                        // user is not in GetUsers, or when SetObjectClient returns false.
                        return Content("Операция не выполнена.");
                    }
                    else
                        return Content("Ошибка входных данных: idObject - " + clientInfo.ObjectID + ", idClient - " + clientInfo.ID + ".");
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                // The log records the ids taken from the bound model.
                HelperCommunication.GetLogger().Error(ex, "HomeController.SaveDataClient(" + clientInfo.ObjectID + ", " + clientInfo.ID + ")");
                return Content("Ошибка выполнения операции. Данные не сохранены.");
            }
        }

        /// <summary>
        /// Метод получения информации о владельце объекта
        /// </summary>
        /// <param name="idObject">Идентификатор объекта</param>
        /// <param name="idClient">Идентификатор владельца объекта</param>
        /// <returns>Код и представление владельца объекта из тела объекта</returns>
        public ActionResult GetClientInfo(string idObject, string idClient)
        {
            // An exception is logged with the raw ids and returned as HTML-encoded text.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {

                    int itmpIdObject;
                    int itmpIdClient;
                    // idObject must be non-empty and both ids must parse as Int32. TryParse
                    // returns false for null or non-numeric text, so for example ("12", "x") gets
                    // the input-error message instead of a lookup.
                    if ((idObject != "") && 
                        (Int32.TryParse(idObject, out itmpIdObject)) && 
                        (Int32.TryParse(idClient, out itmpIdClient)))
                    {
                        MyObject tmpObj;
                        Client tmpClient;
                        // The object must exist in the user's cache and the client must be in its
                        // Clients dictionary.
                        if (HelperCommunication.GetManager().ListObjects(User.Identity.Name).TryGetValue(itmpIdObject, out tmpObj) &&
                            tmpObj.Clients.TryGetValue(itmpIdClient, out tmpClient))
                        {
                            // The cached Client object itself is the model of the partial view.
                            return PartialView(tmpClient);
                        }
                        // This message shows only the object id, even when the object exists and
                        // only the client is missing.
                        return Content("Для id - " + HttpUtility.HtmlEncode(idObject) + ". Нет данных.");
                    }
                    else
                        return Content("Ошибка входных данных: idObject - " + HttpUtility.HtmlEncode(idObject) + ", idClient - " + HttpUtility.HtmlEncode(idClient) + ".");
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, "HomeController.GetClientInfo(" + idObject + ", " + idClient + ")");
                return Content("idObject - " + HttpUtility.HtmlEncode(idObject) + ", idClient - " + HttpUtility.HtmlEncode(idClient) + ". Error - " + HttpUtility.HtmlEncode(ex.Message));
            }
        }

        /// <summary>
        /// Метод постановки/снятия объекта на(с) охрану(ы)
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <param name="arm">true - постановка на охрану, false - снятие с охраны</param>
        /// <returns>Код и представление результата операции</returns>
        public ActionResult ToArm(int id, bool arm)
        {
            // Errors are logged and their message is returned as content.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // A true result is reported only as "command sent to the server"; the returned
                    // text does not say what state the object ends up in.
                    if (HelperCommunication.GetManager().ToArm(User.Identity.Name, id, arm))
                    {
                        // The bold HTML prefix depends on arm: true gives the arm heading, false
                        // the disarm heading. The same prefix is used on the failure path.
                        return Content((arm ? "<b>Постановка объекта на охрану:</b>  " : "<b>Снятие объекта с охраны:</b>  ") + "Команда отправлена на сервер.");
                    }
                    else
                        return Content((arm ? "<b>Постановка объекта на охрану:</b>  " : "<b>Снятие объекта с охраны:</b>  ") + "Ошибка при выполнении команды. " + HelperCommunication.GetProtoMscLib().LastError.Message);
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, "HomeController.ShowModal(" + id + ", " + arm.ToString() + ")");
                // The error text includes the object id and the exception message.
                return Content("id - " + id + ". Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Метод отправления запроса о последних событиях менеджеру
        /// </summary>
        /// <returns>Код и представление просмотра сообщения</returns>
        public ActionResult ReadEvent()
        {
            // Any exception makes this method check the session again and return 403, so the
            // client cannot tell a failure from a lost session.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    // Only users listed in GetUsers can trigger a read, because their IdClient is
                    // passed to the manager.
                    if (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true)
                    {
                        // The SignalR clients are notified only when the manager reports that
                        // ReadEvent succeeded.
                        if (HelperCommunication.GetManager().ReadEvent(HelperCommunication.GetUsers[User.Identity.Name].IdClient))
                        {
                            // The hub context comes from the global connection manager, so the
                            // controller can push messages to ObjectHub clients from outside the
                            // hub.
                            var context = GlobalHost.ConnectionManager.GetHubContext<ObjectHub>();

                            // GetUsersSignalR maps SignalR connection ids to user names. Every
                            // connection of the current user receives addMessage("1"), so each
                            // open tab of the same user is told to refresh.
                            foreach (string nameid in HelperCommunication.GetUsersSignalR
                                .Where(x => x.Value == User.Identity.Name)
                                .Select(y => y.Key))
                            {
                                context.Clients.Client(nameid).addMessage("1");
                            }
                        }
                    }
                    sw.Stop();
                    // The response is empty whether or not ReadEvent succeeded; results reach the
                    // browser only through the SignalR push above.
                    return new EmptyResult();
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                // Even after an exception, ErrorLogin is refreshed with the inactivity message if
                // the session has dropped, before the error is logged and 403 is returned.
                if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                {
                    HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                }
                HelperCommunication.GetLogger().Error(ex, "HomeController.ReadEvent()");
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
        }

        /// <summary>
        /// Метод запроса JSON дерева объектов для обновления механизмом KendoJS
        /// </summary>
        /// <param name="mask">Маска фильтрации</param>
        /// <returns>Строка дерева JSON</returns>
        public string Update(string mask)
        {
            // The tree JSON is returned as the raw string body. Null is returned when the user is
            // not connected or an error occurs, and the framework then sends an empty response
            // body.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // The mask filters the tree built by the manager for this user.
                    return HelperCommunication.GetManager().GetTreeJson(User.Identity.Name, mask);
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Here too, a failure updates ErrorLogin if the user is no longer connected.
                if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                {
                    HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                }

                // Only the exception message is logged here, together with the user name, not the
                // exception object.
                HelperCommunication.GetLogger().Error(ex.Message, "HomeController.Update(). Запрос дерева JSON: " + User.Identity.Name + ". Неудача! ");
                return null;
            }
        }

        /// <summary>
        /// Метод получения списка событий с параметрами
        /// </summary>
        /// <param name="ids">Коллекция идентификаторов</param>
        /// <param name="type">Тип отчета</param>
        /// <param name="subType">Подтип отчета</param>
        /// <param name="period">Последний месяц/Выбранный период</param>
        /// <param name="start">Начало периода</param>
        /// <param name="end">Конец периода</param>
        /// <returns>Код и представление списка событий</returns>
        public ActionResult ShowReport(List<int> ids, int type, int subType, int period, DateTime start, DateTime end)
        {
            // An exception anywhere in the report is logged and its message returned as plain
            // text.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // A null or empty id list returns a heading that asks the user to select
                    // objects, without running any query.
                    if ((ids != null) && (ids.Count != 0))
                    {
                        // sqlText is rebuilt for each object and each query before it is sent to
                        // GetEventReport.
                        string sqlText = "";
                        ReportModel report = new ReportModel();
                        report.StartDate = start;
                        report.EndDate = end;
                        report.Type = type;
                        report.SubType = subType;

                        // Only types 1, 2 and 3 build a report; any other type returns an error
                        // heading immediately.
                        switch (type)
                        {
                            case 1:
                                {
                                    report.NameReport = "Состояние охраны объектов";

                                    // Ids missing from the user's ListObjects are skipped without
                                    // a message, so the report can have fewer entries than were
                                    // selected.
                                    foreach (int id in ids)
                                    {
                                        if (HelperCommunication.GetManager()
                                            .ListObjects(User.Identity.Name).ContainsKey(id))
                                        {
                                            MyObject obj = HelperCommunication.GetManager()
                                                .ListObjects(User.Identity.Name)[id];
                                            ObjectsInfoMin tmpObjMin = new ObjectsInfoMin();
                                            tmpObjMin.InitObjectsInfoMin(obj);

                                            

                                            // Any period other than 1 queries the event history.
                                            // Period 1 builds a single entry from the object's
                                            // current cached state instead.
                                            if (period != 1)
                                            {
                                                // The filter starts with AND and ends with ORDER BY
                                                // event_id. It selects event_type 3 with subtypes
                                                // 13, 14, 25 or 31 whose event_create_time lies
                                                // within start..end (BETWEEN includes both ends).
                                                // For rows whose event_create_time is before
                                                // 2001-01-01, event_time is checked against the
                                                // period instead. Both dates are formatted as
                                                // yyyy-MM-dd HH:mm:ss.
                                                sqlText = " AND (event_type=3 AND " +
                                                          "((event_subtype=13 OR event_subtype=14 OR event_subtype=25 OR event_subtype=31))) " +
                                                          "AND ((event_create_time BETWEEN '" +
                                                          start.ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" +
                                                          end.ToString("yyyy-MM-dd HH:mm:ss") + "') " +
                                                          "OR ((event_create_time < '2001.01.01 00:00:00') AND " +
                                                          "(event_time BETWEEN '" + start.ToString("yyyy-MM-dd HH:mm:ss") +
                                                          "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss") + "')" + "))" +
                                                          " ORDER BY event_id";

                                                // For this report, type 1 and subtype 1 are passed
                                                // as fixed values rather than the request's
                                                // parameters.
                                                tmpObjMin.ListEvents = HelperCommunication.GetManager()
                                                    .GetEventReport(User.Identity.Name, id, sqlText, 1, 1);
                                            }
                                            else
                                            {
                                                string decodeText = "";
                                                string tmpText = "";
                                                // The text after "who=" up to the next CRLF is taken
                                                // from Settings; for example "who=X\r\n" gives "X".
                                                // A "who=" with no CRLF after it makes IndexOf
                                                // return -1, so Substring throws and the outer catch
                                                // reports the error.
                                                if (obj.Settings.Contains("who="))
                                                {
                                                    int firstIndex = obj.Settings.IndexOf("who=");
                                                    int lastIndex = obj.Settings.IndexOf("\r\n", firstIndex);
                                                    decodeText = obj.Settings.Substring(firstIndex + 4, lastIndex - firstIndex - 4);
                                                }

                                                // Bit 16 of State chooses the mode text: a State of
                                                // 65536 gives the armed text, and a State of 0 gives
                                                // the disarmed text.
                                                if (((obj.State >> 16) & 0x1) == 1)
                                                {
                                                    tmpText = "Режим: НА ОХРАНЕ";
                                                }
                                                else
                                                {
                                                    tmpText = "Режим: СНЯТ С ОХРАНЫ";
                                                }

                                                // The single synthetic event carries the capture
                                                // time, the who= text in EncryptData, and the mode
                                                // text.
                                                tmpObjMin.ListEvents.Add(
                                                    new EventObj()
                                                    {
                                                        
                                                        DateTime = obj.CaptureDateTime,
                                                        EncryptData = decodeText,
                                                        Descr = tmpText
                                                    });

                                            }

                                            report.ListObjectsInfo.Add(tmpObjMin);
                                        }
                                    }
                                    break;
                                }
                            case 2:
                                {
                                    // Alarm report: event_type 3 with subtype 2 within the same
                                    // time window. The request's type and subType are passed
                                    // through to GetEventReport.
                                    report.NameReport = "Тревоги с объектов";

                                    foreach (int id in ids)
                                    {
                                        if (HelperCommunication.GetManager()
                                            .ListObjects(User.Identity.Name).ContainsKey(id))
                                        {
                                            MyObject obj = HelperCommunication.GetManager()
                                                .ListObjects(User.Identity.Name)[id];
                                            ObjectsInfoMin tmpObjMin = new ObjectsInfoMin();
                                            tmpObjMin.InitObjectsInfoMin(obj);

                                            sqlText = " AND (event_type=3 AND " +
                                                      "event_subtype=2) " +
                                                      "AND ((event_create_time BETWEEN '" +
                                                      start.ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss") +
                                                      "') " + "OR ((event_create_time < '2001.01.01 00:00:00') AND " +
                                                      "(event_time BETWEEN '" +
                                                      start.ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss") +
                                                      "')" + "))" + " ORDER BY event_id";

                                            tmpObjMin.ListEvents = HelperCommunication.GetManager()
                                                .GetEventReport(User.Identity.Name, id, sqlText, type, subType);

                                            report.ListObjectsInfo.Add(tmpObjMin);
                                        }
                                    }

                                    // SubTypes 2 to 5 add a suffix to the report title; any other
                                    // subType leaves the title as it is.
                                    switch (subType)
                                    {
                                        case 2:
                                            report.NameReport += ". Тревога."; break;
                                        case 3:
                                            report.NameReport += ". Тревожная кнопка."; break;
                                        case 4:
                                            report.NameReport += ". Протечка воды."; break;
                                        case 5:
                                            report.NameReport += ". Утечка газа."; break;
                                    }
                                    break;
                                }
                            case 3:
                                {
                                    // KTS check report. It builds a per-day dictionary of
                                    // placeholder entries from the subtype 13/14 events, then adds
                                    // check results from a second query to the matching days. The
                                    // final loop below filters the days according to subType.
                                    report.NameReport = "Проверка КТС";
                                    foreach (int id in ids)
                                    {
                                        if (HelperCommunication.GetManager()
                                            .ListObjects(User.Identity.Name).ContainsKey(id))
                                        {
                                            MyObject obj = HelperCommunication.GetManager()
                                                .ListObjects(User.Identity.Name)[id];
                                            ObjectsInfoMin tmpObjMin = new ObjectsInfoMin();
                                            tmpObjMin.InitObjectsInfoMin(obj);

                                            // The keys are midnight dates; each list holds the
                                            // day's placeholder first and then any check results.
                                            Dictionary<DateTime, List<EventObj>> events = new Dictionary<DateTime, List<EventObj>>();

                                            // The first query returns only event_type 3, subtypes
                                            // 13 and 14, ordered by event_id, so the code below
                                            // assumes that order is chronological.
                                            sqlText = " AND event_type=3 AND event_subtype IN (13,14) " +
                                                      "AND ((event_create_time BETWEEN '" +
                                                      start.ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss") +
                                                      "') " + "OR ((event_create_time < '2001.01.01 00:00:00') AND " +
                                                      "(event_time BETWEEN '" +
                                                      start.ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss") +
                                                      "')" + "))" + " ORDER BY event_id";


                                            List<EventObj> tmpList = HelperCommunication.GetManager().GetEventReport(User.Identity.Name, id, sqlText, type, subType);
                                            // If the first event is subtype 13, days are filled
                                            // from start's date up to and including the event's
                                            // date. Example: start 1 Mar, first event 3 Mar 10:00
                                            // adds 1, 2 and 3 Mar, because the do-while runs again
                                            // while the event time is later than the next
                                            // midnight. At least one day is always added.
                                            if ((tmpList.Count != 0) && (tmpList[0].SubType == 13))
                                            {
                                                DateTime i = start.Date;
                                                do
                                                {
                                                    if (events.ContainsKey(i) == false)
                                                        events.Add(i.Date, new List<EventObj>(){new EventObj(){Descr = "Проверка не выполнялась", DateTime = i.Date}});
                                                    i = i.Date.AddDays(1);
                                                } while (tmpList[0].DateTime > i);
                                            }

                                            // If the last event is subtype 14, days are filled
                                            // from its date to end. Example: last event 28 Mar
                                            // 15:00 and end 31 Mar 23:59 add 28 to 31 Mar.
                                            if ((tmpList.Count != 0) && (tmpList[tmpList.Count - 1].SubType == 14))
                                            {
                                                DateTime i = tmpList[tmpList.Count - 1].DateTime.Date;
                                                do
                                                {
                                                    if (events.ContainsKey(i) == false)
                                                        events.Add(i.Date, new List<EventObj>() { new EventObj() { Descr = "Проверка не выполнялась", DateTime = i.Date } });
                                                    i = i.Date.AddDays(1);
                                                } while (end > i);
                                            }

                                            // Pairs whose earlier event is subtype 14 fill every
                                            // day from that event's date through the date of the
                                            // next event. After a subtype 13 event nothing is
                                            // filled, so those days get no placeholder.
                                            for (int i = 1; i < tmpList.Count; i++)
                                            {

                                                if ((tmpList[i].SubType == 14) && (tmpList[i - 1].SubType == 14))
                                                {
                                                    DateTime j = tmpList[i - 1].DateTime.Date;
                                                    do
                                                    {
                                                        if (events.ContainsKey(j) == false)
                                                            events.Add(j.Date, new List<EventObj>() { new EventObj() { Descr = "Проверка не выполнялась", DateTime = j.Date } });
                                                        j = j.Date.AddDays(1);
                                                    } while (tmpList[i].DateTime > j);
                                                }
                                                else if ((tmpList[i].SubType == 13) && (tmpList[i - 1].SubType == 14))
                                                {
                                                    DateTime j = tmpList[i - 1].DateTime.Date;
                                                    do
                                                    {
                                                        if (events.ContainsKey(j) == false)
                                                            events.Add(j.Date, new List<EventObj>() { new EventObj() { Descr = "Проверка не выполнялась", DateTime = j.Date } });
                                                        j = j.Date.AddDays(1);
                                                    } while (tmpList[i].DateTime > j);
                                                }

                                            }


                                            // The second query returns the check events:
                                            // event_type 2 subtype 40, and event_type 3 subtypes
                                            // 96 and 97.
                                            sqlText = " AND ((event_type=3 AND event_subtype IN (96,97)) OR " +
                                                      "(event_type=2 AND event_subtype=40))" +
                                                      " AND ((event_create_time BETWEEN '" +
                                                      start.ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss") +
                                                      "') " + "OR ((event_create_time < '2001.01.01 00:00:00') AND " +
                                                      "(event_time BETWEEN '" +
                                                      start.ToString("yyyy-MM-dd HH:mm:ss") + "' AND '" + end.ToString("yyyy-MM-dd HH:mm:ss") +
                                                      "')" + "))" + " ORDER BY event_id";

                                            tmpList = HelperCommunication.GetManager().GetEventReport(User.Identity.Name, id, sqlText, type, subType);

                                            // g looks ahead from j through one possible sequence:
                                            // a 2/40 event, then optionally 3/96, then optionally
                                            // 3/97.
                                            int g = 0;
                                            for (int j = 0; j < tmpList.Count; j++)
                                            {
                                                g = j;
                                                List<EventObj> tmpEventList;
                                                // The result goes into the list of the day the event
                                                // falls on. A day without a placeholder gives null,
                                                // and the ?.Add calls below then drop the result.
                                                events.TryGetValue(tmpList[g].DateTime.Date, out tmpEventList);

                                                // Only a 2/40 event starts a sequence; every other
                                                // event is passed over by the loop. When the 2/40
                                                // event is the last in the list, it is recorded as
                                                // "not performed" with its own time.
                                                if ((tmpList[g].Type == 2) && (tmpList[g].SubType == 40))
                                                {
                                                    g++;
                                                    if (tmpList.Count <= g)
                                                    {
                                                        // A continue inside this switch moves on to the next
                                                        // j. SubTypes 2 and 4 therefore never record "not
                                                        // performed" entries.
                                                        switch (subType)
                                                        {
                                                            case 2:
                                                                continue;
                                                            case 4:
                                                                continue;
                                                        }
                                                        tmpEventList
                                                            ?.Add(new EventObj()
                                                            {
                                                                Descr = "Проверка не выполнена", DateTime = tmpList[g - 1].DateTime
                                                            });
                                                    }
                                                    else if ((tmpList[g].Type == 3) && (tmpList[g].SubType == 96))
                                                    {
                                                        g++;
                                                        if (tmpList.Count <= g)
                                                        {
                                                            switch (subType)
                                                            {
                                                                case 2:
                                                                    continue;
                                                                case 4:
                                                                    continue;
                                                            }
                                                            tmpEventList
                                                                ?.Add(new EventObj()
                                                                {
                                                                    Descr = "Проверка не выполнена",
                                                                    DateTime = tmpList[g - 2].DateTime,
                                                                    SensorNumber = tmpList[g - 1].SensorNumber,
                                                                    SensorName = tmpList[g - 1].SensorName
                                                                });
                                                        }
                                                        else if ((tmpList[g].Type == 3) && (tmpList[g].SubType == 97))
                                                        {
                                                            // The complete sequence 40, 96, 97 has been
                                                            // consumed: j jumps to the 97 event so the loop
                                                            // resumes after it. "Performed" is recorded with the
                                                            // 40 event's time and the 97 event's sensor, except
                                                            // for subTypes 3 and 4.
                                                            j = g;
                                                            if ((subType != 3) && (subType != 4))
                                                            {
                                                                tmpEventList
                                                                    ?.Add(new EventObj()
                                                                    {
                                                                        Descr = "Проверка выполнена",
                                                                        DateTime = tmpList[g - 2].DateTime,
                                                                        SensorNumber = tmpList[g].SensorNumber,
                                                                        SensorName = tmpList[g].SensorName
                                                                    });
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // 3/96 followed by something other than 3/97 is
                                                            // recorded as "not performed" with the 96 event's
                                                            // sensor.
                                                            switch (subType)
                                                            {
                                                                case 2:
                                                                    continue;
                                                                case 4:
                                                                    continue;
                                                            }
                                                            tmpEventList
                                                                ?.Add(new EventObj()
                                                                {
                                                                    Descr = "Проверка не выполнена",
                                                                    DateTime = tmpList[g - 2].DateTime,
                                                                    SensorNumber = tmpList[g - 1].SensorNumber,
                                                                    SensorName = tmpList[g - 1].SensorName
                                                                });
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // 2/40 followed by anything other than 3/96 is
                                                        // recorded as "not performed" without sensor data.
                                                        switch (subType)
                                                        {
                                                            case 2:
                                                                continue;
                                                            case 4:
                                                                continue;
                                                        }
                                                        tmpEventList
                                                            ?.Add(new EventObj()
                                                            {
                                                                Descr = "Проверка не выполнена", DateTime = tmpList[g - 1].DateTime
                                                            });
                                                    }
                                                }
                                            }

                                            // A day with results drops its placeholder. A day with
                                            // only the placeholder keeps it for subTypes 1 and 4
                                            // and loses it for the others. The result: subType 1
                                            // shows everything, 2 only "performed", 3 only "not
                                            // performed" results, and 4 only the days that still
                                            // hold placeholders.
                                            foreach (List<EventObj> item in events.Values)
                                            {
                                                if (item.Count > 1)
                                                {
                                                    item.RemoveAt(0);
                                                }
                                                else
                                                {
                                                    if ((subType != 4) && (subType != 1))
                                                        item.RemoveAt(0);
                                                }
                                                tmpObjMin.ListEvents.AddRange(item);
                                            }
                                            report.ListObjectsInfo.Add(tmpObjMin);
                                        }
                                    }
                                    break;
                                }
                            default:
                                return Content("<div class=\"report__head\"><h2 class=\"report__title\">" +
                                               "Тип отчета некорректен.</h2></div>");
                        }

                        
                        try
                        {
                            // Objects are sorted by the part of Number before the first dot.
                            // OrderBy compares these parts as strings, so "10.2" comes before
                            // "9.1".
                            report.ListObjectsInfo =
                                report.ListObjectsInfo.OrderBy(x => x.Number.Split('.')[0]).ToList();
                        }
                        catch (Exception ex)
                        {
                            // A sort failure, such as a null Number, is only logged, and the
                            // report is shown in its unsorted order.
                            HelperCommunication.GetLogger().Error(ex, "HomeController.ShowReport(параметры). Сортировка списка.");  
                        }
                        return PartialView(report);
                    }
                    else
                    {
                        return Content("<div class=\"report__head\"><h2 class=\"report__title\">" +
                                       "Необходимо выбрать объект(ы).</h2></div>");
                    }
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, "HomeController.ShowReport(параметры).");
                return Content("Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Метод показа настроек
        /// </summary>
        /// <returns>Код и представление страницы настроек</returns>
        public ActionResult ShowSettings()
        {
            // Errors are logged and their message returned as plain text.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // The shared Settings object is the model of the settings partial view.
                    return PartialView(HelperCommunication.Settings);
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, "HomeController.ShowSettings().");
                return Content("Error - " + ex.Message);
            }
        }

        /// <summary>
        /// Метод сохранения настроек
        /// </summary>
        /// <param name="nameCompany">Имя компании</param>
        /// <param name="phone">Телефон</param>
        /// <param name="support">Техническая поддержка</param>
        /// <param name="feedback">Обратная связь</param>
        /// <returns>Код и представление страницы</returns>
        public ActionResult SaveSettings(string nameCompany, string phone, string support, string feedback)
        {
            // Errors, including a null nameCompany or a missing temporary logo, are logged and
            // their message returned as text.
            try
            {
                if ((HelperCommunication.GetProtoMscLib().IsOpened && HelperCommunication.IsConnect(User.Identity.Name)) == true)
                {
                    // Single quotes in the company name become double quotes; a null name throws
                    // here, before any setting changes.
                    HelperCommunication.Settings.NameCompany = nameCompany.Replace('\'', '\"');
                    HelperCommunication.Settings.Phone = phone;
                    HelperCommunication.Settings.Support = support;
                    HelperCommunication.Settings.Feedback = feedback;

                    // Settings are saved before the logo copy. If the copy below fails, the new
                    // settings are already stored even though the response reports an error.
                    HelperCommunication.Settings.SaveSettings();

                    // The image is loaded from logo_tmp.png and saved again as logo.png, so a logo
                    // uploaded earlier becomes the current one. Dispose releases the image and its
                    // source file.
                    Image tmpImage = Image.FromFile(Server.MapPath(@"../Images/logo_tmp.png"));
                    tmpImage.Save(Server.MapPath(@"../Images/logo.png"));
                    tmpImage.Dispose();

                    // 202 Accepted signals success to the caller.
                    return new HttpStatusCodeResult(HttpStatusCode.Accepted);
                }
                else
                {
                    if ((HelperCommunication.IsConnect(User.Identity.Name) == false) && (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name) == true))
                    {
                        HelperCommunication.ErrorLogin = "Вы были отключены от сервера автоматически, из-за длительной неактивности.";
                    }
                    return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, "HomeController.SaveSettings(" + nameCompany + ", " + phone + ", " + support + ", " + feedback + ")");
                return Content("Ошибка при сохранении данных. Сообщение: " + ex.Message);
            }
        }

        /// <summary>
        /// Метод загрузки собственного логотипа
        /// </summary>
        /// <returns>Код и представление страницы</returns>
        public ActionResult Upload()
        {
            // This action has only the Authorize check, not the connection check. Any failure
            // while saving is logged and answered with 403.
            try
            {
                // Request.Files yields the form field names. Every posted file is written to the
                // same logo_tmp.png, so when several files are sent the last one saved remains.
                foreach (string file in Request.Files)
                {
                    var fileContent = Request.Files[file];
                    if (fileContent != null)
                    {
                        fileContent.SaveAs(Server.MapPath(@"~/Images/logo_tmp.png"));
                    }
                }
                // 202 is returned even when no file was posted.
                return new HttpStatusCodeResult(HttpStatusCode.Accepted);
            }
            catch (Exception ex)
            {
                HelperCommunication.GetLogger().Error(ex, "HomeController.Upload(). Ошибка при загрузки изображения");
                return new HttpStatusCodeResult(HttpStatusCode.Forbidden);
            }
        }
    }
}
