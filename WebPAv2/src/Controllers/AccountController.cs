/*
 * Handles sign-in and sign-out against a ProtoMscLib connection shared through
 * HelperCommunication. On login it reuses or creates a client number for the user name and records
 * the user in two shared maps, one keyed by name and one by client number. It then connects with
 * the submitted credentials and requests a byte reply, which CreateXml turns into an XML user
 * list. That list sets the IsAdm, IsArm, IsDisarm and IsPersonal flags, and these feed a cookie
 * identity issued through the OWIN authentication manager before the redirect to Home/Objects.
 * Logout disconnects the client number stored for the signed-in name and clears the cookie.
 */
using Microsoft.Owin.Security;
using SolteRex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Claims;
using System.Web;
using System.Web.Mvc;
using System.Xml;
using WebPAv2.Models;

namespace WebPAv2.Controllers
{
    public class AccountController : Controller
    {
        /// <summary>
        /// Resolved from the current request's OWIN context on each access, so it can only be used
        /// while a request is being handled.
        /// </summary>
        private IAuthenticationManager AuthenticationManager
        {
            get
            {
                return HttpContext.GetOwinContext().Authentication;
            }
        }

        public ActionResult Login()
        {
            // Moves the pending shared message into the model-wide error slot, then blanks the
            // shared field so that message shows on this one rendering only.
            ModelState.AddModelError("", HelperCommunication.ErrorLogin);
            HelperCommunication.ErrorLogin = "";
            return View(new LoginViewModel());
        }

        /// <summary>
        /// Авторизация.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Login(LoginViewModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Times the whole login; the elapsed time is logged only when sign-in
                    // succeeds.
                    Stopwatch stop = new Stopwatch();
                    stop.Start();
                    ProtoMscLib library = HelperCommunication.GetProtoMscLib();

                    if (!ModelState.IsValid)
                    {
                        return View(model);
                    }

                    // Each step must succeed in turn: library opened, connect, reply received,
                    // reply parsed to XML. Any failure falls through to the generic message built
                    // from library.LastError.
                    if (library.IsOpened)
                    {
                        // -1 marks no client yet. A name already in GetUsers reuses its stored
                        // IdClient, so repeated logins under one name share a client number.
                        int clientNum = -1;
                        if (HelperCommunication.GetUsers.ContainsKey(model.Name))
                        {
                            clientNum = HelperCommunication.GetUsers[model.Name].IdClient;
                        }
                        else
                        {
                            // A newly created client number is registered in both maps only when
                            // it is not -1.
                            clientNum = library.CreateClient();
                            if (clientNum != -1)
                            {
                                // TryAdd keeps the first entry stored for a name. The reverse map
                                // added next lets a client number be looked up back to its user
                                // name.
                                HelperCommunication.GetUsers.TryAdd(model.Name, new Help.User
                                {
                                    Name = model.Name,
                                    Password = model.Password,
                                    IdClient = clientNum,
                                    LastActivity = DateTime.Now
                                });

                                HelperCommunication.GetUsersAlt.TryAdd(clientNum, model.Name);
                            }
                        }

                   
                        if (library.MscConnect(clientNum, model.Name, model.Password))
                        {
                            byte[] dat = new byte[0];
                            byte[] recData = null;
                            // Sends request code 21 with an empty payload. On success recData
                            // holds the reply bytes, which CreateXml reads as zero-terminated
                            // text.
                            if (library.MscIoCtrl(clientNum, 21, dat, ref recData))
                            {
                                // A null document, from an empty reply or unparsable text, skips
                                // to the error message.
                                XmlDocument doc = CreateXml(recData);
                                if (doc != null)
                                {
                                    Dictionary<string, Help.UserPCN> list = new Dictionary<string, Help.UserPCN>();
       

                                        // Each child of the root element becomes one UserPCN keyed
                                        // by its Name. Dictionary.Add throws on a repeated name,
                                        // and the outer catch then redisplays the login view.
                                        foreach (XmlNode nd in doc.DocumentElement.ChildNodes)
                                    {
                                        Help.UserPCN a = new Help.UserPCN(nd);
                                        list.Add(a.Name, a);
                                    }

                                    // The User object is reused across logins, so all four flags
                                    // are reset first; otherwise rights from an earlier login
                                    // under this name would carry over.
                                    HelperCommunication.GetUsers[model.Name].IsAdm = false;
                                    HelperCommunication.GetUsers[model.Name].IsArm = false;
                                    HelperCommunication.GetUsers[model.Name].IsDisarm = false;
                                    HelperCommunication.GetUsers[model.Name].IsPersonal = false;

                                    if (list.ContainsKey(model.Name))
                                    {
                                        int r = list[model.Name].Role;
                                        // Role 0 grants nothing, and roles 1 and 3 grant IsAdm
                                        // only. Roles 5 and 6 derive the flags from the Rights=
                                        // entry in the user's Settings text. Any other role leaves
                                        // every flag false.
                                        switch(r) {

                                            case 0:
                                                // observer
                                                break;
                                            case 1:
                                            case 3:
                                                //admin 
                                                HelperCommunication.GetUsers[model.Name].IsAdm = true;
                                                break;
                                            case 5:
                                            case 6:
                                                //armst
                                                int startSetting = list[model.Name].Settings.IndexOf("Rights=");
                                                if (startSetting == -1)
                                                    break;

                                                int endSetting = list[model.Name].Settings.IndexOf("\r\n", startSetting);
                                                // The value starts 7 characters past the key, the
                                                // length of "Rights=", and runs to the next CRLF.
                                                // For Settings "Rights=01006\r\n", startSetting is 0
                                                // and endSetting is 12, giving Substring(7, 5) =
                                                // "01006".
                                                string rights = list[model.Name].Settings.Substring(startSetting + 7, endSetting - startSetting - 7);

                                                if (rights.Length > 4)
                                                {
                                                    // Character 4 of the rights string is read as one
                                                    // hex digit. Bit 2 sets IsAdm, bit 1 sets IsArm and
                                                    // bit 0 sets IsDisarm. For "01006" the digit 6
                                                    // (binary 110) sets IsAdm and IsArm only. A non-hex
                                                    // character throws, ending the login in the catch.
                                                    int charA = int.Parse(rights[4].ToString(), System.Globalization.NumberStyles.HexNumber);
                                                    if (((charA >> 2) & 0x1) == 1)
                                                        HelperCommunication.GetUsers[model.Name].IsAdm = true;

                                                    if (((charA >> 1) & 0x1) == 1)
                                                        HelperCommunication.GetUsers[model.Name].IsArm = true;

                                                    if ((charA & 0x1) == 1)
                                                        HelperCommunication.GetUsers[model.Name].IsDisarm = true;

                                                    
                                                }

                                                if (rights.Length > 1)
                                                {
                                                    // Character 1 is also read as hex, and only its
                                                    // lowest bit is used, setting IsPersonal. In "01006"
                                                    // the digit 1 sets it.
                                                    int charI = int.Parse(rights[1].ToString(), System.Globalization.NumberStyles.HexNumber);
                                                    if ((charI & 0x1) == 1)
                                                        HelperCommunication.GetUsers[model.Name].IsPersonal = true;
                                                }

                                                    break;
                                        }
                                    }
                                    else
                                    {
                                        // no rights
                                        HelperCommunication.GetUsers[model.Name].IsAdm = false;
                                        HelperCommunication.GetUsers[model.Name].IsArm = false;
                                        HelperCommunication.GetUsers[model.Name].IsDisarm = false;
                                        HelperCommunication.GetUsers[model.Name].IsPersonal = false;
                                    }

                                    // Name and role claim types are set to ClaimTypes.Name and
                                    // ClaimTypes.Role, so User.Identity.Name later yields the
                                    // login name and role checks see "admin" only when IsAdm is
                                    // set. The IdClient claim carries the library client number
                                    // inside the cookie.
                                    ClaimsIdentity identity = new ClaimsIdentity("ApplicationCookie",
                                        ClaimTypes.Name, ClaimTypes.Role);

                                    identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, model.Name, ClaimValueTypes.String));
                                    identity.AddClaim(new Claim(ClaimTypes.Name, model.Name, ClaimValueTypes.String));
                                    identity.AddClaim(new Claim("http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider", "OWIN Provider", ClaimValueTypes.String));
                                    identity.AddClaim(new Claim(ClaimTypes.Role, HelperCommunication.GetUsers[model.Name].IsAdm ? "admin" : "", ClaimValueTypes.String));
                                    identity.AddClaim(new Claim("Password", model.Password, ClaimValueTypes.String));
                                    identity.AddClaim(new Claim("IdClient", clientNum.ToString(), ClaimValueTypes.String));



                                    // Any existing sign-in is cleared before the new cookie is
                                    // issued. IsPersistent, taken from the remember box, decides
                                    // whether the cookie outlives the browser session.
                                    AuthenticationManager.SignOut();
                                    AuthenticationManager.SignIn(new AuthenticationProperties
                                    {
                                        IsPersistent = model.remember
                                    }, identity);

                                    stop.Stop();
                                   
                                    
                                    // Per-user data is loaded through the shared manager after the
                                    // cookie is issued and before the redirect.
                                    HelperCommunication.GetManager().LoadData(model.Name);
                                    HelperCommunication.GetLogger().Debug("Авторизация: " + model.Name + ". Время - " + stop.Elapsed);
                                    return RedirectToAction("Objects", "Home");
                                }
                            }
                        }
                    }

                    // Reached when any step above fails, and reports the library's last error
                    // message. An invalid model skips it and is simply redisplayed.
                    ModelState.AddModelError("", "Подключение и авторизация не выполнены. Сообщение: " + library.LastError.Message);
                }
                return View(model);
            }
            catch (Exception e)
            {
                // Any exception, including a failed hex parse in the rights handling, is logged
                // with the user name, and the form is shown again without the submitted model.
                HelperCommunication.GetLogger().Error(e, "AccountController.Login(" + model.Name + ")");
                return View();
            }
        }

        /// <summary>
        /// Disconnects the library client stored for the current user name, if there is one, then
        /// clears the cookie. The user stays in GetUsers, so a later login reuses the same client
        /// number.
        /// </summary>
        public ActionResult Logout()
        {
            try
            {
                ProtoMscLib library = HelperCommunication.GetProtoMscLib();
                if (HelperCommunication.GetUsers.ContainsKey(User.Identity.Name))
                {
                    library.MscDisconnect(HelperCommunication.GetUsers[User.Identity.Name].IdClient);
                }
                
                AuthenticationManager.SignOut();
                return RedirectToAction("Login", "Account");
            }
            catch (Exception e)
            {
                // Errors are logged and the user is still sent to the login page.
                HelperCommunication.GetLogger().Error(e, "AccountController.Logout()");
                return RedirectToAction("Login", "Account");
            }
            
        }

        /// <summary>
        /// Создает xml
        /// </summary>
        private XmlDocument CreateXml(byte[] data)
        {
            try
            {
                // The reply is read as a C-style string. The loop stops at the first zero byte, or
                // at the array end if there is none, so i ends as the text length.
                int i = 0;

                for (; i < data.Length; ++i)
                {
                    if (data[i] == 0x00)
                    {
                        break;
                    }
                }

                // An empty reply, or one that begins with a zero byte, yields null rather than an
                // empty document.
                if (i > 0)
                {
                    // Encoding.Default is the system's default code page, so how non-ASCII names
                    // decode depends on the server's settings.
                    string xmlDoc = System.Text.Encoding.Default.GetString(data, 0, i);
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced in the text are not
                    // fetched.
                    doc.XmlResolver = null;
                    doc.LoadXml(xmlDoc);
                    return doc;
                }
                return null;
            }
            catch (Exception e)
            {
                // Malformed XML or a null array ends here with null, which Login treats like a
                // failed query.
                HelperCommunication.GetLogger().Error(e, "AccountController.CreateXml(). Ошибка при попытке сделать xml из массива байт.");
                return null;
            }
        }
    }
}
