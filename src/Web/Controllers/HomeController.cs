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
            // The anonymous object crosses into the view through the dynamic ViewBag, and its
            // members are internal, so the view reading them from another assembly fails at
            // runtime. Each item holds a display label and a tag name; the values are the tags,
            // not the labels.
            var types = new
            {
                width = "40px",
                items = new object[]
                {
                    new {text="Paragraph",value="P"},
                    new {text="My Paragraph", value="BlockQuote"},
                    new {text="Heading 1",value="H1"},
                    new {text="Heading 2",value="H2"}
                }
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
        /// This nested class is separate from the local types variable, which stays anonymous.
        /// </summary>
        public class types
        {
            public string text { get; set; }

            public string value { get; set; }
        }
    }
}
