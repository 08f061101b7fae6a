/*
 * Tests the web layer in three ways. Pages are rendered by launching the compiled web host under
 * mono and scanning its standard output for expected markup. OperationModel's data annotations
 * reject a blank identifier. GetAllRecords returns a fresh list on each call. The render helper
 * blocks until the host exits, so each page test waits for the whole process.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Uploader.Controllers;
using Xunit;

namespace Uploader.Tests
{
    public class WebTests
    {
        /// <summary>
        /// Page paths are joined with spaces into one argument string, so a path containing a space
        /// would split into two arguments.
        /// </summary>
        static string Render(params string[] pages)
        {
            var start = new ProcessStartInfo("mono", Path.Combine(Services.Root, "src/Web/bin/WebHost.exe") + " " + string.Join(" ", pages))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, since waiting first could deadlock
                // once the redirected pipe buffer fills.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void PagesRenderThroughTheHostingApi()
        {
            string output = Render("Home/Index", "Home/About", "Home/Contact");

            Assert.Contains("<select style=\"width:40px\">", output);
            Assert.Contains("<option value=\"P\">Paragraph</option>", output);
            Assert.Contains("<option value=\"BlockQuote\">My Paragraph</option>", output);
            Assert.Contains("<option value=\"H1\">Heading 1</option>", output);
            Assert.Contains("<option value=\"H2\">Heading 2</option>", output);
            Assert.Contains("<p>Your application description page.</p>", output);
            Assert.Contains("<p>Your contact page.</p>", output);
            // This fails if the text "Error" appears anywhere in the combined output of all three
            // pages.
            Assert.DoesNotContain("Error", output);
        }

        [Theory]
        [InlineData("")]
        [InlineData("   ")]
        public void OperationIdIsRequired(string id)
        {
            var model = new OperationModel(id, "ALFKI");
            var results = new List<ValidationResult>();

            // Passing true checks every validation attribute, and Assert.Single then requires that
            // "ALFKI" raises no failure of its own.
            bool valid = Validator.TryValidateObject(model, new ValidationContext(model), results, true);

            Assert.False(valid);
            Assert.Equal("Please Select an Item", Assert.Single(results).ErrorMessage);
        }

        [Fact]
        public void GetAllRecordsGivesANewListOfTenEachCall()
        {
            var list = OperationModel.GetAllRecords();
            // Clearing this list must leave the next call at ten items, which shows the method
            // does not hand out one shared list.
            list.Clear();

            var again = OperationModel.GetAllRecords();
            Assert.Equal(10, again.Count);
            Assert.Equal("1001 ALFKI", again[0].OperationId + " " + again[0].OperationName);
            // The distinct count equals the full count only when no two records share an
            // OperationId.
            Assert.Equal(again.Select(m => m.OperationId).Distinct().Count(), again.Count);
        }
    }
}
