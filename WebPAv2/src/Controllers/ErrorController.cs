/*
 * Renders the default error view for the ErrorPage action, with no model.
 */
using System.Web.Mvc;

namespace WebPAv2.Controllers
{
    public class ErrorController : Controller
    {

        public ActionResult ErrorPage()
        {
           
            return View();
        }
    }
}
