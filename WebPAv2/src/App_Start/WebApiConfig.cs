using System.Web.Http;

namespace WebPAv2
{
    public static class WebApiConfig
    {
        /// <summary>
        /// Web api (api/pa/...): маршруты из атрибутов контроллеров, ответы в JSON
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }
    }
}
