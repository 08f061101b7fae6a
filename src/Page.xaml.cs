using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace Uploader
{
	public partial class Page : UserControl
	{
        static int i = -1;

        private Uploader _uploader;

		public Page()
		{
			// The handler is attached before InitializeComponent, so it is in place when the
			// Loaded event is raised.
			this.Loaded += new RoutedEventHandler(Page_Loaded);

			this.InitializeComponent();
		}

		/// <summary>
		/// Creates the uploader and registers it for access from page script.
		/// </summary>
		/// <param name="e"></param>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _uploader = new Uploader();

            // Page script reaches the uploader's scriptable members and events under the name
            // "Uploader".
            HtmlPage.RegisterScriptableObject("Uploader", _uploader);
		}
	}
}
