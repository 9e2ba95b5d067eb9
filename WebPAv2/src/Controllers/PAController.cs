/*
 * Exposes a Web API under "api/pa" that logs a user in through the shared protocol library and
 * then serves groups, objects, arming commands and events to callers who present the session key
 * that Login returns. Login reuses or creates a library client keyed by the name plus "_api",
 * connects it, and stores a new UserApi under a fresh GUID in HelperCommunication.GetUsersApi.
 * Each other action looks that GUID up, refreshes its LastActivity, and calls the manager with the
 * stored name or client id. Every action answers HTTP 200 with a ResultAction envelope, so callers
 * must check IsDone rather than the status code.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Web;
using System.Net.Http;
using System.Web.Http;
using Microsoft.Owin.Security;
using SolteRex;
using WebPAv2.Help;
using WebPAv2.Models;

namespace WebPAv2.Controllers
{
    /// <summary>
    /// Common response envelope: IsDone reports success, Error carries the message on failure, and
    /// Data holds the payload, which is the session GUID after Login or whatever the manager
    /// returned.
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    public class ResultAction
    {
        public bool IsDone { get; set; }
        public string Error { get; set; }
        public object Data { get; set; }
    }

    [System.Web.Http.RoutePrefix("api/pa")]
    public class PAController : ApiController
    {
        private IAuthenticationManager AuthenticationManager => Request.GetOwinContext().Authentication;

        // the name and password come in the body (form or JSON), as on the site's login form, not in the address
        [Route("Login")]
        public IHttpActionResult Login([FromBody] LoginViewModel login)
        {
            var name = login?.Name;
            var password = login?.Password;
            try
            {
                // The library is fetched on every login; if it is not open, control skips straight
                // to the failure response built from its LastError.
                var library = HelperCommunication.GetProtoMscLib();
                if (library.IsOpened)
                {
                    // -1 is treated as "no client": when CreateClient returns it, nothing is
                    // registered in either user map.
                    var idClient = -1;
                    // Keys carry the "_api" suffix, so API logins have their own entries in
                    // GetUsers apart from keys without it; an existing entry's client id is
                    // reused, so repeated logins for one name share a client.
                    if (HelperCommunication.GetUsers.ContainsKey(name + "_api"))
                    {
                        idClient = HelperCommunication.GetUsers[name + "_api"].IdClient;
                    }
                    else
                    {
                        idClient = library.CreateClient();
                        if (idClient != -1)
                        {
                            // Two maps are filled together, GetUsers from the suffixed name to the
                            // User and GetUsersAlt from the client id back to that name, so a
                            // client can be found from either side.
                            HelperCommunication.GetUsers.TryAdd(name + "_api", new User()
                            {
                                Name = name,
                                Password = password,
                                IdClient = idClient,
                                LastActivity = DateTime.Now
                            });
                            HelperCommunication.GetUsersAlt.TryAdd(idClient, name + "_api");
                        }
                    }
                    // Only a successful MscConnect produces a session; on false the code falls
                    // through to the warning and failure response below.
                    if (library.MscConnect(idClient, name, password))
                    {
                        try
                        {
                            // Each successful login gets a new GUID, so a user who logs in twice
                            // holds two valid keys that point at the same IdClient.
                            var guid = Guid.NewGuid().ToString();
                            HelperCommunication.GetUsersApi.TryAdd(guid, new UserApi()
                            {
                                Name = name + "_api",
                                Password = password,
                                IdClient = idClient,
                                Guid = guid,
                                LastActivity = DateTime.Now
                            });
                            // LoadData receives the suffixed name, the same value later actions
                            // pass to the manager through UserApi.Name.
                            HelperCommunication.GetManager().LoadData(name + "_api");
                            HelperCommunication.GetLogger().Debug("Авторизация ( web api): " + name + "_api.");
                            return Ok(new ResultAction() { IsDone = true, Data = guid});
                        }
                        catch (Exception e)
                        {
                            // If LoadData or logging throws here, the GUID added above stays in
                            // GetUsersApi, but the caller gets IsDone false without receiving it,
                            // and the exception is not logged.
                            return Ok(new ResultAction() { IsDone = false, Error = e.Message});
                        }
                    }
                }
                // Reached when the library is not open or MscConnect returned false; both cases
                // report the library's LastError message.
                HelperCommunication.GetLogger().Warn("Ошибка авторизации ( web api): " + name + ". Ошибка: " + library.LastError.Message);
                return Ok(new ResultAction()
                {
                    Error = "Подключение и авторизация не выполнены. Сообщение: " + library.LastError.Message,
                    IsDone = false
                });

            }
            catch (Exception e)
            {
                // The outer catch covers failures anywhere in the login, including getting the
                // library, and returns the exception message to the caller.
                HelperCommunication.GetLogger().Error(e, "PAController.Login(" + name + ")");
                return Ok(new ResultAction()
                {
                    Error = "Подключение и авторизация не выполнены. Сообщение: " + e.Message,
                    IsDone = false
                });
            }
        }

        [Route("Groups")]
        public IHttpActionResult GetGroups(string guid)
        {
            try
            {
                // The GUID is the only credential checked; an unknown or missing key yields the
                // "authorization required" error.
                if (HelperCommunication.GetUsersApi.ContainsKey(guid))
                {
                    // LastActivity is stamped before the manager call, so the request counts as
                    // activity even if that call then throws.
                    HelperCommunication.GetUsersApi[guid].LastActivity = DateTime.Now;
                    var groups = HelperCommunication.GetManager().ListGroups(HelperCommunication.GetUsersApi[guid].Name);
                    // A null list from the manager is read as the user not being known to the
                    // server, and the caller is told to log in again.
                    if (groups != null)
                    {
                        return Ok(new ResultAction() { IsDone = true, Data = groups});
                    }
                    else
                    {
                        return Ok(new ResultAction() { IsDone = false, Error = "Данного пользователя нет на сервере. Возможно надо авторизоваться."});
                    }
                }
                return Ok(new ResultAction() { IsDone = false, Error = "Необходима авторизация."});

            }
            catch (Exception e)
            {
                HelperCommunication.GetLogger().Error(e, "PAController.GetGroups(" + guid + ")");
                return Ok(new ResultAction() {IsDone = false, Error = e.Message});
            }
        }

        [Route("Objects")]
        public IHttpActionResult GetObjects(string guid)
        {
            try
            {
                if (HelperCommunication.GetUsersApi.ContainsKey(guid))
                {
                    HelperCommunication.GetUsersApi[guid].LastActivity = DateTime.Now;
                    // Same flow as GetGroups, using the manager's object list for the stored name.
                    var objects = HelperCommunication.GetManager().ListObjects(HelperCommunication.GetUsersApi[guid].Name);
                    if (objects != null)
                    {
                        return Ok(new ResultAction() {IsDone = true, Data = objects});
                    }
                    else
                    {
                        return Ok(new ResultAction() { IsDone = false, Error = "Данного пользователя нет на сервере. Возможно надо авторизоваться."});
                    }
                }
                return Ok(new ResultAction() { IsDone = false, Error = "Необходима авторизация."});

            }
            catch (Exception e)
            {
                HelperCommunication.GetLogger().Error(e, "PAController.GetObjects(" + guid + ")");
                return Ok(new ResultAction() { IsDone = false, Error = e.Message});
            }
        }

        [Route("ToArm")]
        public IHttpActionResult ToArm(string guid, int idObject, bool arm)
        {
            try
            {
                if (HelperCommunication.GetUsersApi.ContainsKey(guid))
                {
                    HelperCommunication.GetUsersApi[guid].LastActivity = DateTime.Now;
                    // The object id and arm flag are passed to the manager unchanged; a false
                    // result means the command was not sent.
                    var isSent = HelperCommunication.GetManager().ToArm(HelperCommunication.GetUsersApi[guid].Name,idObject, arm);
                    if (isSent)
                    {
                        return Ok(new ResultAction() { IsDone = true});
                    }
                    // Unlike the other actions, a failed send reports the library's LastError
                    // rather than fixed text.
                    return Ok(new ResultAction() { IsDone = false, Error = HelperCommunication.GetProtoMscLib().LastError.Message});
                }
                return Ok(new ResultAction() { IsDone = false, Error = "Необходима авторизация."});

            }
            catch (Exception e)
            {
                // The log entry includes all three arguments so a failed command can be matched to
                // its request.
                HelperCommunication.GetLogger().Error(e, "PAController.ToArm(" + guid + ", " + idObject + ", "+arm+")");
                return Ok(new ResultAction() { IsDone = false, Error = e.Message});
            }

        }

        [Route("Event")]
        public IHttpActionResult GetEvent(string guid, string request)
        {
            try
            {
                if (HelperCommunication.GetUsersApi.ContainsKey(guid))
                {
                    HelperCommunication.GetUsersApi[guid].LastActivity = DateTime.Now;
                    // The request string is forwarded unchanged, and a null result is treated the
                    // same way as an unknown user.
                    var events = HelperCommunication.GetManager().GetEvent(HelperCommunication.GetUsersApi[guid].Name, request);
                    if (events != null)
                    {
                        return Ok(new ResultAction() { IsDone = true, Data = events });
                    }
                    else
                    {
                        return Ok(new ResultAction()
                            {IsDone = false, Error = "Данного пользователя нет на сервере. Возможно надо авторизоваться."});
                    }
                }
                return Ok(new ResultAction() {IsDone = false, Error = "Необходима авторизация."});

            }
            catch (Exception e)
            {
                HelperCommunication.GetLogger().Error(e, "PAController.GetEvent(" + guid + ", "+request+")");
                return Ok(new ResultAction() {IsDone = false, Error = e.Message});
            }
        }

        [Route("ReadEvent")]
        public IHttpActionResult GetReadEvent(string guid)
        {
            try
            {
                if (HelperCommunication.GetUsersApi.ContainsKey(guid))
                {
                    HelperCommunication.GetUsersApi[guid].LastActivity = DateTime.Now;
                    // ReadEvent is called with the client id rather than the name, and its outcome
                    // is not checked, so IsDone true here only means no exception was thrown.
                    HelperCommunication.GetManager().ReadEvent(HelperCommunication.GetUsersApi[guid].IdClient);
                    return Ok(new ResultAction() { IsDone = true});
                }
                return Ok(new ResultAction() { IsDone = false, Error = "Необходима авторизация." });

            }
            catch (Exception e)
            {
                // As in the other actions, the GUID is written to the log together with the
                // exception.
                HelperCommunication.GetLogger().Error(e, "PAController.GetReadEvent(" + guid + ")");
                return Ok(new ResultAction() { IsDone = false, Error = e.Message });
            }
        }
    }
}
