namespace WebPAv2.Controllers
{
    /// <summary>
    /// [Authorize] of the controllers is MVC's: they import both System.Web.Mvc and Microsoft.AspNet.SignalR,
    /// each of which has an AuthorizeAttribute, and a class of their own namespace takes the name first.
    /// </summary>
    public class AuthorizeAttribute : System.Web.Mvc.AuthorizeAttribute
    {
    }
}
