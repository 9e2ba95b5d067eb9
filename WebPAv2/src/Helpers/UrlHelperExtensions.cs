/*
 * Renders a navigation menu as HTML list items. BuildHomeMenu turns each NavigationLink into an li
 * that wraps an anchor whose href comes from the route tables. The item whose controller and
 * action equal the current request's route values gets the active class. Items are joined into one
 * MvcHtmlString with no enclosing ul, so the view must supply the list element.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace WebPAv2.Helpers
{
    public static class UrlHelperExtensions
    {
        public static MvcHtmlString BuildHomeMenu(this UrlHelper url, List<NavigationLink> links)
        {
            List<MvcHtmlString> l = new List<MvcHtmlString>();
            foreach (NavigationLink link in links)
            {
                MvcHtmlString menuItem =
                  url.BuildNavigationLinkInternal(link.Text, link.Action, link.Controller, null, IsActive(url, link.Controller, link.Action));

                l.Add(menuItem);
            }
            // MvcHtmlString returns its markup unencoded, so concatenating the items keeps the
            // tags intact. An empty list gives an empty string.
            return new MvcHtmlString(l.Aggregate("", (current, menuItem) => current + menuItem));
        }

        private static MvcHtmlString BuildNavigationLinkInternal(this UrlHelper url, string linkText, string actionName, string controllerName, RouteValueDictionary routeValues, bool isActive = false)
        {
            string href = url.Action(actionName, controllerName, routeValues);
            // Link text is HTML-encoded; null or empty text gives an empty anchor.
            TagBuilder link = new TagBuilder("a") { InnerHtml = !string.IsNullOrEmpty(linkText) ? HttpUtility.HtmlEncode(linkText) : string.Empty };
            link.MergeAttribute("href", href);

            TagBuilder item = new TagBuilder("li") { InnerHtml = link.ToString(TagRenderMode.Normal) };
            if (isActive)
            {
                item.AddCssClass("active");
            }

            return new MvcHtmlString(item.ToString(TagRenderMode.Normal));
        }


        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "home" does not match a route value of
        /// "Home". Missing or blank route values make no item active.
        /// </summary>
        private static bool IsActive(UrlHelper url, string controller, string action)
        {
            if (!url.RequestContext.RouteData.Values.ContainsKey("controller")
                || !url.RequestContext.RouteData.Values.ContainsKey("action"))
            {
                return false;
            }
            string routeController = url.RequestContext.RouteData.Values["controller"] as string;
            string routeAction = url.RequestContext.RouteData.Values["action"] as string;
            if (string.IsNullOrWhiteSpace(routeController) || string.IsNullOrWhiteSpace(routeAction))
            {
                return false;
            }
            return controller == routeController && action == routeAction;
        }
    }

    /// <summary>
    /// Holds the text, action name and controller name for one menu item.
    /// </summary>
    public class NavigationLink
    {
        public NavigationLink()
        {

        }

        public NavigationLink(string text, string action, string controller)
        {
            Text = text;
            Action = action;
            Controller = controller;
        }

        public string Text { get; set; }

        public string Action { get; set; }

        public string Controller { get; set; }
    }
}
