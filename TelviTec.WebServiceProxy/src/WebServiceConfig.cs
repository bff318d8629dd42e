/*
 * Creates a FusionService proxy and points it at the caller's URL when one is given.
 */
namespace TelviTec.WebServiceProxy
{
    public class WebServiceConfig
    {
        public static FusionService setupWebServiceProxy( string url, string userName, string password )
        {
            FusionService service = new FusionService();

            // A null URL, or one of six characters or fewer, keeps the proxy's default Url; for
            // example "http:/" is ignored.
            if (url != null && url.Length > 6)
            {
                service.Url = url;  // explicit request to go to this specific URL
            }

            return service;
        }

    }
}
