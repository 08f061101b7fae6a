using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Web;
using System.Web.Mvc;

namespace Uploader.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            // The view reads these through the dynamic ViewBag from another assembly, so they are
            // an ExpandoObject and public types rather than anonymous ones. Each item holds a
            // display label and a tag name; the values are the tags, not the labels.
            dynamic types = new System.Dynamic.ExpandoObject();
            types.width = "40px";
            types.items = new types[]
                {
                    new types {text="Paragraph",value="P"},
                    new types {text="My Paragraph", value="BlockQuote"},
                    new types {text="Heading 1",value="H1"},
                    new types {text="Heading 2",value="H2"}
                };

            ViewBag.types = types;
            return View();
        }

        public ActionResult About()
        {
            ViewBag.Message = "Your application description page.";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "Your contact page.";

            return View();
        }

        /// <summary>
        /// One item of the Index dropdown.
        /// </summary>
        public class types
        {
            public string text { get; set; }

            public string value { get; set; }
        }
    }
}
