/*
 * Lets the user pick a graphics preset (low, medium, high or custom) and writes that preset's
 * values into the application settings. The preset is stored as an integer under "SGrPresset",
 * where 0 to 2 are the presets and 3 means custom. The preset buttons store their index and call
 * GrafikaSwitch, which detaches the combo box handlers, writes the values, saves, and then
 * reattaches the handlers. The PresetActive flag separates writes made by a preset from the user's
 * own edits. While it is false, a combo box change or a Click switches the stored preset to
 * custom.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Launcher.Pages {
	public partial class Settings : Page {
		// Global pointers
		readonly MainWindow mw;

		/// <summary>
		/// Stays false until the constructor ends, so ComboBox_SelectionChanged ignores selection
		/// events raised by InitializeComponent and by the first GrafikaSwitch.
		/// </summary>
		bool isinit = false;

		public bool IsxrGameDbgAvailable { get; set; }
		/// <summary>
		/// Computed once in the constructor from IsxrGameDbgAvailable and exposed for binding
		/// through DataContext = this.
		/// </summary>
		public Visibility GameDbgVis { get; set; }
		
		/// <summary>
		/// Touches only ComboBoxes that are direct children of the two grids; nested ones are
		/// skipped. Removing a handler that is not attached does nothing, so this is safe to call
		/// repeatedly.
		/// </summary>
		private void DeleteCallBacksFromComboBoxes() { 
			foreach (var control in GRF_Grid.Children) {
				if (control is ComboBox) {
					((ComboBox)control).SelectionChanged -= ComboBox_SelectionChanged;
				}
			}
			foreach (var control in GRF_Grid_screen.Children) {
				if (control is ComboBox) {
					((ComboBox)control).SelectionChanged -= ComboBox_SelectionChanged;
				}
			}
		}

		/// <summary>
		/// Must follow a matching DeleteCallBacksFromComboBoxes call: adding the handler twice
		/// would make ComboBox_SelectionChanged run twice per change.
		/// </summary>
		private void SetCallBacksToComboBoxes() {
			foreach (var control in GRF_Grid.Children) {
				if (control is ComboBox) {
					((ComboBox)control).SelectionChanged += ComboBox_SelectionChanged;
				}
			}
			foreach (var control in GRF_Grid_screen.Children) {
				if (control is ComboBox) {
					((ComboBox)control).SelectionChanged += ComboBox_SelectionChanged;
				}
			}
		}

		/// <summary>
		/// Starts true so that nothing before the first GrafikaSwitch completes counts as a user
		/// edit.
		/// </summary>
		bool PresetActive = true;

		public Settings() {
			InitializeComponent();
			// Runs before mw is assigned, so GrafikaSwitch and everything it calls must not use
			// mw.
			GrafikaSwitch();

			// A MainWindow must already be open; otherwise mw is null and reading
			// isxrGameDbgAvailable throws.
			mw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;


			IsxrGameDbgAvailable = mw.isxrGameDbgAvailable;
			GameDbgVis = (IsxrGameDbgAvailable) ? Visibility.Visible : Visibility.Collapsed;
			DataContext = this;
			isinit = true;
		}

		/// <summary>
		/// Highlights exactly one preset button. A stored value out of range, such as 7 or -1, is
		/// clamped to 3, so the custom button is highlighted.
		/// </summary>
		void GUIButtonsSelect() {
			string normalBackground = "#FF212942";
			string selectedBackground = "#FF3D4767";
			// The unboxing cast requires the setting to hold an int.
			int val = (int)Launcher.Properties.Settings.Default["SGrPresset"];
			if (val < 0 || val > 3) { val = 3; }
			_CPresset.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((val == 3) ? selectedBackground : normalBackground));
			_HPresset.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((val == 2) ? selectedBackground : normalBackground));
			_MPresset.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((val == 1) ? selectedBackground : normalBackground));
			_LPresset.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((val == 0) ? selectedBackground : normalBackground));
		}

		/// <summary>
		/// Baseline shared by every preset. Cr_detail_radius, Cr_detail_height,
		/// _r_lights_volumetric and _r_shadow_clouds are set only here, so all three presets keep
		/// these values.
		/// </summary>
		void GPreSetup() {
			// low min
			Launcher.Properties.Settings.Default["Cps_lod_textures"] = 0;
			Launcher.Properties.Settings.Default["Cscreen"] = 0;
			Launcher.Properties.Settings.Default["Cr_detail_density"] = 1;
			Launcher.Properties.Settings.Default["Cr_detail_radius"] = 3;
			Launcher.Properties.Settings.Default["Cr_detail_height"] = 3;
			Launcher.Properties.Settings.Default["Cr_shadows"] = 0;
			Launcher.Properties.Settings.Default["Cr_sun_shafts"] = 0;
			Launcher.Properties.Settings.Default["Cr_ao_quality"] = 0;
			Launcher.Properties.Settings.Default["Ctess_quality"] = 0;
			Launcher.Properties.Settings.Default["_r_ssao_enable"] = false;
			Launcher.Properties.Settings.Default["_r_tessellation"] = false;
			Launcher.Properties.Settings.Default["_r_motion_blur"] = false;
			Launcher.Properties.Settings.Default["_r_lights_volumetric"] = true;
			Launcher.Properties.Settings.Default["_r_shadow_clouds"] = true;

			Launcher.Properties.Settings.Default["_r_ssr_water_enable"] = false;
			Launcher.Properties.Settings.Default["_r_ssr_surfaces"] = false;

			Launcher.Properties.Settings.Default["_r_wireframe"] = false;
			Launcher.Properties.Settings.Default["_r_disasm_shaders"] = false;
			Launcher.Properties.Settings.Default["_r_hlsl_skip_errors"] = false;
			Launcher.Properties.Settings.Default["_r_debug_hlsl_compile"] = false;
			Launcher.Properties.Settings.Default["_r_shaders_cache"] = false;
		}

		/// <summary>
		/// Writes the same values the baseline already set, so low ends up equal to the GPreSetup
		/// baseline.
		/// </summary>
		void GLowSetup() {
			//low norm
			GPreSetup();

			Launcher.Properties.Settings.Default["Cps_lod_textures"] = 0;
			Launcher.Properties.Settings.Default["Cr_detail_density"] = 1;
			Launcher.Properties.Settings.Default["Cscreen"] = 0;
			Launcher.Properties.Settings.Default["Cr_shadows"] = 0;
			Launcher.Properties.Settings.Default["Cr_sun_shafts"] = 0;
			Launcher.Properties.Settings.Default["Cr_ao_quality"] = 0;
			Launcher.Properties.Settings.Default["Ctess_quality"] = 0;

			Launcher.Properties.Settings.Default["_r_ssao_enable"] = false;

			Launcher.Properties.Settings.Default["_r_tessellation"] = false;
			Launcher.Properties.Settings.Default["_r_motion_blur"] = false;

			Launcher.Properties.Settings.Default["_r_ssr_water_enable"] = false;
			Launcher.Properties.Settings.Default["_r_ssr_surfaces"] = false;

			Launcher.Properties.Settings.Default["_r_wireframe"] = false;
			Launcher.Properties.Settings.Default["_r_disasm_shaders"] = false;
			Launcher.Properties.Settings.Default["_r_hlsl_skip_errors"] = false;
			Launcher.Properties.Settings.Default["_r_debug_hlsl_compile"] = false;
			Launcher.Properties.Settings.Default["_r_shaders_cache"] = false;

			GUIButtonsSelect();
		}

		/// <summary>
		/// Differs from low in detail density 2, shadows, sun shafts and AO quality 1, and SSAO
		/// enabled.
		/// </summary>
		void GMedSetup() {
			GPreSetup();

			Launcher.Properties.Settings.Default["Cps_lod_textures"] = 0;
			Launcher.Properties.Settings.Default["Cr_detail_density"] = 2;
			Launcher.Properties.Settings.Default["Cscreen"] = 0;
			Launcher.Properties.Settings.Default["Cr_shadows"] = 1;
			Launcher.Properties.Settings.Default["Cr_sun_shafts"] = 1;
			Launcher.Properties.Settings.Default["Cr_ao_quality"] = 1;
			Launcher.Properties.Settings.Default["Ctess_quality"] = 0;

			Launcher.Properties.Settings.Default["_r_ssao_enable"] = true;

			Launcher.Properties.Settings.Default["_r_tessellation"] = false;
			Launcher.Properties.Settings.Default["_r_motion_blur"] = false;

			Launcher.Properties.Settings.Default["_r_ssr_water_enable"] = false;
			Launcher.Properties.Settings.Default["_r_ssr_surfaces"] = false;

			Launcher.Properties.Settings.Default["_r_wireframe"] = false;
			Launcher.Properties.Settings.Default["_r_disasm_shaders"] = false;
			Launcher.Properties.Settings.Default["_r_hlsl_skip_errors"] = false;
			Launcher.Properties.Settings.Default["_r_debug_hlsl_compile"] = false;
			Launcher.Properties.Settings.Default["_r_shaders_cache"] = false;

			GUIButtonsSelect();
		}

		/// <summary>
		/// Raises shadows, sun shafts and AO quality to 2 and enables both SSR options on top of
		/// the medium values.
		/// </summary>
		void GHighSetup() {
			GPreSetup();

			Launcher.Properties.Settings.Default["Cps_lod_textures"] = 0;
			Launcher.Properties.Settings.Default["Cscreen"] = 0;
			Launcher.Properties.Settings.Default["Cr_detail_density"] = 2;
			Launcher.Properties.Settings.Default["Cr_shadows"] = 2;
			Launcher.Properties.Settings.Default["Cr_sun_shafts"] = 2;
			Launcher.Properties.Settings.Default["Cr_ao_quality"] = 2;
			Launcher.Properties.Settings.Default["Ctess_quality"] = 0;
			Launcher.Properties.Settings.Default["_r_ssao_enable"] = true;
			Launcher.Properties.Settings.Default["_r_tessellation"] = false;
			Launcher.Properties.Settings.Default["_r_motion_blur"] = false;

			Launcher.Properties.Settings.Default["_r_ssr_water_enable"] = true;
			Launcher.Properties.Settings.Default["_r_ssr_surfaces"] = true;

			Launcher.Properties.Settings.Default["_r_wireframe"] = false;
			Launcher.Properties.Settings.Default["_r_disasm_shaders"] = false;
			Launcher.Properties.Settings.Default["_r_hlsl_skip_errors"] = false;
			Launcher.Properties.Settings.Default["_r_debug_hlsl_compile"] = false;
			Launcher.Properties.Settings.Default["_r_shaders_cache"] = false;

			GUIButtonsSelect();
		}

		/// <summary>
		/// Detaches the handlers first, so the preset's writes cannot trigger
		/// ComboBox_SelectionChanged. The handlers are reattached only after Save, and PresetActive
		/// is cleared last.
		/// </summary>
		void GrafikaSwitch() {
			// Dispatcher.Invoke runs synchronously on the UI thread, so the handlers are gone
			// before any value is written.
			this.Dispatcher.Invoke(() => {
				DeleteCallBacksFromComboBoxes();
			});
			PresetActive = true;
			switch ((int)Launcher.Properties.Settings.Default["SGrPresset"])
			{
				case 0:
					GLowSetup();
					break;
				case 1:
					GMedSetup();
					break;
				case 2:
					GHighSetup();
					break;
				// Custom (3) or any unknown value leaves every setting as it is and only refreshes
				// the button highlight.
				default:
					GUIButtonsSelect();
					break;
			}

			Launcher.Properties.Settings.Default.Save();
			this.Dispatcher.Invoke(() => {
				SetCallBacksToComboBoxes();
			});
			PresetActive = false;
		}

		/// <summary>
		/// Ignored while a preset is being applied; otherwise any edit marks the preset as custom
		/// and persists immediately.
		/// </summary>
		void Click(object sender, RoutedEventArgs e) {
			if (PresetActive) return;
			Launcher.Properties.Settings.Default["SGrPresset"] = 3;
			GUIButtonsSelect();
			Launcher.Properties.Settings.Default.Save();
		}

		private void BN_Back_Click(object sender, RoutedEventArgs e) {
			mw.Navigation.GoBack();
		}

		private void ClickStyle(object sender, RoutedEventArgs e) {
			// Click never reads its arguments, so passing nulls is harmless.
			Click(null, null);
		}

		/// <summary>
		/// Saves whenever the page is initialised, but switches the preset to custom only when the
		/// change did not come from a preset.
		/// </summary>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (!isinit) return;
			if (!PresetActive) {
				Launcher.Properties.Settings.Default["SGrPresset"] = 3;
				GUIButtonsSelect();
			}
			Launcher.Properties.Settings.Default.Save();
		}

		private void LPresset_Click(object sender, RoutedEventArgs e) {
			Launcher.Properties.Settings.Default["SGrPresset"] = 0;
			GrafikaSwitch();
		}

		private void MPresset_Click(object sender, RoutedEventArgs e) {
			Launcher.Properties.Settings.Default["SGrPresset"] = 1;
			GrafikaSwitch();
		}

		private void HPresset_Click(object sender, RoutedEventArgs e) {
			Launcher.Properties.Settings.Default["SGrPresset"] = 2;
			GrafikaSwitch();
		}

		private void CPresset_Click(object sender, RoutedEventArgs e) {
			Launcher.Properties.Settings.Default["SGrPresset"] = 3;
			GrafikaSwitch();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e) {
			PresetActive = true;
			// With PresetActive set to true, this call only saves the settings and leaves the
			// stored preset unchanged.
			ComboBox_SelectionChanged(null, null);
			PresetActive = false;
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e) {
			// The handlers are restored only through GrafikaSwitch, and Page_Loaded does not call
			// it.
			DeleteCallBacksFromComboBoxes();
		}
	}
}
