using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Launcher.Tests
{
	public class ResourceTests
	{
		/// <summary>
		/// Every page and dictionary that MainWindow and its pages open by URI must be compiled
		/// into Launcher.g.resources, or that screen fails at run time.
		/// </summary>
		static readonly string[] Opened =
		{
			"mainwindow.baml", "pages/settings.baml", "pages/main.baml", "pages/karamba.baml", "pages/donate.baml",
			"languages/russian.baml", "languages/english.baml", "languages/ukrainian.baml",
		};

		[Fact]
		public void OpenedXamlIsCompiledIn()
		{
			var launcher = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Launcher.exe"));
			using var stream = launcher.GetManifestResourceStream("Launcher.g.resources");
			Assert.NotNull(stream);
			using var reader = new ResourceReader(stream);
			var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
			Assert.All(Opened, name => Assert.Contains(name, names));
		}
	}
}
