/*
 * Builds the launcher's main window. If either required file under bin is missing, it collapses
 * the menu column, hides the side panels and shows a fallback page. Otherwise it asks the native
 * library for buffer sizes, lets Open fill those buffers, and shows the returned images and
 * strings. It then restores the saved language and disables a set of built-in navigation commands
 * on the Frame. Menu and donate buttons change pages by fading the Frame out, navigating and
 * fading it in, and canChangePage blocks further clicks until the innermost fade-in lambda runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Launcher
{
	/// <summary>
	/// Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();

			if (!File.Exists("bin/launcher.lbin") || !File.Exists("bin/mCore.dll")) //  Заглушка если не удалось загрузить родной запускатор.
			{
				menuColumn.Width = new GridLength(0);
				blurZone.Visibility = Visibility.Hidden;
				screens.Visibility = Visibility.Hidden;
				gamefolder.Visibility = Visibility.Hidden;
				Navigation.Navigate(source: new Uri(uriString: "Pages/karamba.xaml", UriKind.Relative));
			}
			else
			{
				string projectName = "NoData", mode = "NoData";
				bool debugStatus = false;
				bool grmStatus = false;
				int logoLength = 0, iconLength = 0, bgiLength = 0;
				// DataMemory must run before the buffers are created, because its three lengths
				// set the sizes of the arrays that Open then fills.
				DataMemory(ref logoLength, ref iconLength, ref bgiLength);
				byte[] logo_buf = new byte[logoLength];
				byte[] icon_buf = new byte[iconLength];
				byte[] bgi_buf = new byte[bgiLength];
				try
				{
					// Open answers through callbacks: the name and mode strings arrive via the two
					// delegates, and the flags and image bytes arrive through the ref arguments
					// and the buffers. If it throws, the defaults "NoData" and false stay in
					// place and the images are left empty.
					Open(prj => projectName = prj, lkey => mode = lkey, ref debugStatus, ref grmStatus, logo_buf, icon_buf, bgi_buf);
				}
				catch (Exception ee)
				{
					MessageBox.Show(messageBoxText: ee.Message);
					logo_buf = icon_buf = bgi_buf = new byte[0];
				}
				// A length of zero, or a failed Open, leaves the buffer empty, which gives no image.
				GameLogo = byteToImage(logo_buf);
				GameIcon.Source = byteToImage(icon_buf);
				image.Source = byteToImage(bgi_buf);
				EngineName.Text = projectName;
				gameMode = mode;
				isGrmAvailable = grmStatus;
				isxrGameDbgAvailable = debugStatus;
			}
			// The path is relative, so it is resolved against the process's current directory, as
			// is the path in Screenshots_Click.
			if (!Directory.Exists(@".\datafiles\screenshots\"))
			{
				ScreenShotsButton.IsEnabled = false;
			}
			Navigation.Visibility = Visibility.Visible;

			// A saved index that is out of range falls back to 0 and is saved. For example, a
			// saved 3 with only two items gives index 0.
			if (LanguageBox.Items.Count > Properties.Settings.Default.SLanguage)
				LanguageBox.SelectedIndex = Properties.Settings.Default.SLanguage;
			else
			{
				LanguageBox.SelectedIndex = 0;
				Properties.Settings.Default.SLanguage = 0;
				Properties.Settings.Default.Save();
			}
			// The handler is attached only after SelectedIndex is set, so that assignment does not
			// fire it. The direct call with null arguments then applies the dictionary once, and
			// the handler ignores both arguments.
			LanguageBox.SelectionChanged += Language_SelectionChanged;
			Language_SelectionChanged(null, null);

			#region free navicommands
			// Each command gets an empty Executed handler on the Frame, so invoking it runs
			// nothing instead of the Frame's own journal, zoom or page behaviour.
			RoutedUICommand[] freenavi =
			{
				NavigationCommands.BrowseBack, NavigationCommands.BrowseForward, NavigationCommands.BrowseHome, NavigationCommands.BrowseStop, NavigationCommands.Refresh, NavigationCommands.Favorites, NavigationCommands.Search, NavigationCommands.IncreaseZoom, NavigationCommands.DecreaseZoom, NavigationCommands.Zoom, NavigationCommands.NextPage, NavigationCommands.PreviousPage, NavigationCommands.FirstPage, NavigationCommands.LastPage, NavigationCommands.GoToPage, NavigationCommands.NavigateJournal
			};

			foreach (var naviCommand in freenavi)
			{
				Navigation.CommandBindings.Add(new CommandBinding(naviCommand, (sender, args) => { }));
			}
			#endregion
		}
		/// <summary>
		/// One animator instance is shared by every fade, through GetAnimator.
		/// </summary>
		private CR_Animation animation = new CR_Animation();

		/// <summary>
		/// Holds the mode string from Open, or "NoData" if Open threw. It stays "" in the fallback
		/// branch.
		/// </summary>
		public string gameMode = "";

		#region INIT
		/// <summary>
		/// Both imports load bin/mCore.dll by relative path with stdcall. The constructor calls
		/// them only after checking that this file exists.
		/// </summary>
		[DllImport("bin/mCore.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern int Open(ResponseDelegate prj_res, ResponseDelegate lkey_res, ref bool dbg, ref bool grm, byte[] logo_buf, byte[] icon_buf, byte[] bg_buf);
		[DllImport("bin/mCore.dll", CallingConvention = CallingConvention.StdCall)]
		public static extern void DataMemory(ref int logo, ref int icon, ref int bg);

		public delegate void ResponseDelegate(string s);
		/// <summary>
		/// These public fields are set once in the constructor. In the fallback branch they keep
		/// their defaults, null and false.
		/// </summary>
		public ImageSource GameLogo;
		public bool isGrmAvailable;
		public bool isxrGameDbgAvailable;
		#endregion

		public CR_Animation GetAnimator()
		{
			return this.animation;
		}

		#region ToolBarEvents
		private void ToolBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove throws unless the left button is pressed, so the check limits it to
			// left-button presses.
			if (e.ChangedButton == MouseButton.Left)
				DragMove();
		}
		#endregion

		#region translateFunctions
		/// <summary>
		/// The stream is never disposed, and with the default cache option the bitmap may read from
		/// it later. An empty array has nothing to decode and gives null.
		/// </summary>
		BitmapImage byteToImage(byte[] bytes)
		{
			if (bytes.Length == 0)
				return null;
			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.StreamSource = new MemoryStream(bytes);
			bitmapImage.EndInit();
			return bitmapImage;
		}
		#endregion



		/// <summary>
		/// The same dict instance is reused: its Source is reassigned and it is added again on each
		/// change. oldDict serves only to build a Uri to compare against.
		/// </summary>
		private readonly ResourceDictionary dict = new ResourceDictionary();
		private readonly ResourceDictionary oldDict = new ResourceDictionary();
		private void LanguageChange(string locale)
		{
			// The locale is a ComboBoxItem's Name, so an item named "en" loads
			// "./languages/en.xaml".
			dict.Source = new Uri("./languages/" + locale + ".xaml", UriKind.Relative);

			// For every known language, the merged dictionary with that Source is removed before the
			// selected one is added, so only one stays merged.
			for (int i = 0; i < LanguageBox.Items.Count; i++)
			{
				var tag = (LanguageBox.Items[i] as ComboBoxItem).Name;
				oldDict.Source = new Uri("./languages/" + tag + ".xaml", UriKind.Relative);

				if (oldDict != null)
					Application.Current.Resources.MergedDictionaries.Remove(Application.Current.Resources.MergedDictionaries.FirstOrDefault(merged => merged.Source == oldDict.Source));
			}

			Application.Current.Resources.MergedDictionaries.Add(dict);
			// The index is saved rather than the name, which is why the constructor range-checks
			// it against the item count on startup.
			Properties.Settings.Default.SLanguage = LanguageBox.SelectedIndex;
			Properties.Settings.Default.Save();
		}
		private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Close();
		}
		private void Minimize_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}
		private void Window_StateChanged(object sender, EventArgs e)
		{
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{

		}
		private bool canChangePage = true;
		private void MenuButton_Click(object sender, RoutedEventArgs e)
		{
			if (!canChangePage)
				return;
			// The button's Name doubles as the page file name. A button named "Settings" while the
			// Frame shows "Pages/Settings.xaml" returns early, so the current page is not
			// reloaded.
			if (Navigation.Source.ToString().Contains((sender as Button).Name))
				return;
			// The flag is cleared before the fade-out and set back only in the lambda passed to
			// the fade-in, so clicks during either fade are ignored.
			canChangePage = false;
			GetAnimator().RunDoubleAnimation(Navigation, 1.0, 0, Frame.OpacityProperty, 0.2, new ExponentialEase { EasingMode = EasingMode.EaseIn },
				() =>
				{
					Navigation.Navigate(new Uri("Pages/" + (sender as Button).Name + ".xaml", UriKind.Relative));
					GetAnimator().RunDoubleAnimation(Navigation, 0, 1.0, Frame.OpacityProperty, 0.2, null, () =>
					{
						canChangePage = true;
					});
				}
			);
		}

		private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxItem selected = (ComboBoxItem)LanguageBox.SelectedItem;
			LanguageChange(selected.Name);
		}
		private void GameFolder_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("explorer.exe", ".\\");
		}
		private void Screenshots_Click(object sender, RoutedEventArgs e)
		{
			Process.Start("explorer.exe", @".\datafiles\screenshots\");
		}

		private void DonateIconSwitch(bool switchIcon)
		{
			// SetResourceReference binds to the resource key, so the button text follows later
			// language changes.
			DonateButton.SetResourceReference(Button.ContentProperty, switchIcon ? "Back" : "Donate");
		}
		private void Donate_Click(object sender, RoutedEventArgs e)
		{
			if (!canChangePage)
				return;
			this.canChangePage = false;
			// Exactly 1.0 means the blur panel is fully shown. The panel then fades out and the
			// Frame moves to Donate; any other value fades it back in and returns with GoBack to
			// the page shown before Donate.
			if (blurZone.Opacity == 1.0)
			{
				GetAnimator().RunDoubleAnimation(blurZone, blurZone.Opacity, 0.0, Grid.OpacityProperty, 0.5, new ExponentialEase { EasingMode = EasingMode.EaseInOut }, null);
				DonateIconSwitch(true);
				GetAnimator().RunDoubleAnimation(Navigation, Navigation.Opacity, 0, Frame.OpacityProperty, 0.25, null,
				() =>
				{
					Navigation.Navigate(new Uri("Pages/Donate.xaml", UriKind.Relative));
					GetAnimator().RunDoubleAnimation(Navigation, Navigation.Opacity, 1.0, Frame.OpacityProperty, 0.25, null, () =>
					{
						this.canChangePage = true;
					});
				}
			);
			}
			else
			{
				// The else branch always fades the blur in from 0.0, whatever its current opacity.
				GetAnimator().RunDoubleAnimation(blurZone, 0.0, 1.0, Grid.OpacityProperty, 0.5, new ExponentialEase { EasingMode = EasingMode.EaseOut }, null);
				DonateIconSwitch(false);
				GetAnimator().RunDoubleAnimation(Navigation, Navigation.Opacity, 0, Frame.OpacityProperty, 0.25, null,
					() =>
					{
						Navigation.GoBack();
						GetAnimator().RunDoubleAnimation(Navigation, Navigation.Opacity, 1.0, Frame.OpacityProperty, 0.25, null, () =>
						{
							canChangePage = true;
						});
					}
				);
			}

			// This width animation runs alongside the fades above and is not tied to
			// canChangePage.
			Storyboard storyboard = new Storyboard();
			DoubleAnimation menuWidthAnimation = new DoubleAnimation() { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }, Duration = TimeSpan.FromSeconds(0.5) };
			Timeline.SetDesiredFrameRate(menuWidthAnimation, 60);
			storyboard.Children.Add(menuWidthAnimation);
			// The direction depends on blurZone.Opacity as read here. Exactly 0.0 widens the
			// column to 250; any other value collapses it to 0.
			if (blurZone.Opacity == 0.0)
			{
				menuWidthAnimation.From = menuColumn.ActualWidth;
				menuWidthAnimation.To = 250;
			}
			else
			{
				menuWidthAnimation.From = menuColumn.ActualWidth;
				menuWidthAnimation.To = 0;
			}

			Storyboard.SetTarget(menuWidthAnimation, menuColumn);
			// MaxWidth is the animated property. From uses ActualWidth, so the motion starts at
			// the width currently drawn rather than at an earlier MaxWidth.
			Storyboard.SetTargetProperty(menuWidthAnimation, new PropertyPath("(ColumnDefinition.MaxWidth)"));
			storyboard.Begin();
		}
	}
}
