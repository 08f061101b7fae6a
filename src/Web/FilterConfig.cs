/*
 * Adds one global MVC filter, HandleErrorAttribute, to the collection that is passed in.
 */
using System.Web;
using System.Web.Mvc;

namespace Uploader
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
            filters.Add(new HandleErrorAttribute());
        }
    }
}
