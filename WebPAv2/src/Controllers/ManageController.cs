/*
 * Serves a Test view that only authenticated users can reach, because of the Authorize attribute.
 */
using System.Web;
using System.Web.Mvc;

namespace WebPAv2.Controllers
{
    [Authorize]
    public class ManageController : Controller
    {
        public ActionResult Test()
        {
            return View();
        }
    }
}
