using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Launcher.Pages {
	public partial class Main : Page {
		public Main() {
			InitializeComponent();
			// Shows the game's logo that the main window read from the native core.
			MainWindow mw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
			Logo.Source = mw.GameLogo;
		}
	}
}
