/*
 * Checks a URLComboBox against registry keys made under one test root, which Dispose removes from
 * both hives after each test. Each test builds a key of named URLs with Key and shows the box
 * through Show. It then sets Text and calls ValidateChildren, and compares the box's items and the
 * values that Values reads back.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Windows_Forms;
using Xunit;

public class URLComboBoxTests : IDisposable
{
	const string Root = @"Software\URLComboBoxTests\";

	/// <summary>
	/// These libc calls move descriptor 2 so that what is written to standard error can be captured
	/// in a file.
	/// </summary>
	[DllImport("libc")] static extern int open(string path, int flags);
	[DllImport("libc")] static extern int dup(int fd);
	[DllImport("libc")] static extern int dup2(int fd, int fd2);

	/// <summary>
	/// Reports design mode and offers no services, so the box acts as it would in a designer.
	/// </summary>
	class DesignSite : ISite
	{
		public IComponent Component { get { return null; } }
		public IContainer Container { get { return null; } }
		public bool DesignMode { get { return true; } }
		public string Name { get; set; }
		public object GetService(Type serviceType) { return null; }
	}

	// A key of the test's own holding the named values, each "http://<name>/".
	static string Key(RegistryKey hive, string name, params string[] values)
	{
		using(RegistryKey key = hive.CreateSubKey(Root + name))
			foreach(string v in values) key.SetValue(v, "http://" + v + "/");
		return Root + name;
	}

	// Shows the box on a form beside a control that focus can move to; shell is what the
	// shell stand-in was asked for meanwhile on standard error.
	static Form Show(URLComboBox box, out string shell)
	{
		string log = Path.GetTempFileName();
		// Saves the current standard error so it can be put back once the form is shown.
		int stderr = dup(2);
		// Flag 1 opens the log write-only, and dup2 makes it descriptor 2 while the form creates
		// its handles.
		dup2(open(log, 1), 2);
		Form form = new Form();
		form.Controls.Add(box);
		form.Controls.Add(new TextBox());
		form.Show();
		dup2(stderr, 2);
		shell = File.ReadAllText(log);
		File.Delete(log);
		return form;
	}

	static string[] Values(string key)
	{
		using(RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
			return k.GetValueNames().OrderBy(n => n).Select(n => n + "=" + k.GetValue(n)).ToArray();
	}

	public void Dispose()
	{
		// Passing false means a key that a test never created raises no exception; LocalMachine is
		// cleared because the hive test writes there.
		Registry.CurrentUser.DeleteSubKeyTree(Root, false);
		Registry.LocalMachine.DeleteSubKeyTree(Root, false);
	}

	[Fact]
	public void AutoCompleteIsAskedForTheEditWindowWithFlags()
	{
		URLComboBox box = new URLComboBox { MRUKey = "", Flags = AutoCompleteFlags.URLMRU | AutoCompleteFlags.UseTab };
		string shell;
		// The handle is cast to long so that {0:x} prints it as lowercase hex, to match the
		// captured text.
		using(Show(box, out shell)) Assert.Contains(string.Format("window 0x{0:x}, flags 0x0000000c", (long)box.Handle), shell);
	}

	[Fact]
	public void LoadStopsAtTheFirstMissingName()
	{
		// url3 is absent, so url4 is never read and only two items are expected.
		URLComboBox box = new URLComboBox { MRUKey = Key(Registry.CurrentUser, "load", "url1", "url2", "url4") };
		string shell;
		using(Form form = Show(box, out shell))
		{
			// A recreated handle does not load the list again.
			form.ShowInTaskbar = false;
			Assert.Equal(new object[] { "http://url1/", "http://url2/" }, box.Items.Cast<object>());
		}
	}

	[Fact]
	public void ValidatedStoresNewTextOnlyOnce()
	{
		string key = Key(Registry.CurrentUser, "remember", "url1", "url2"), shell;
		// An item of the list's own is not counted in the stored names.
		URLComboBox box = new URLComboBox { MRUKey = key, Items = { "http://other/" } };
		using(Form form = Show(box, out shell))
			foreach(string text in new[] { "http://new/", "http://url1/", "http://new/", "" })
			{
				box.Text = text;
				form.ValidateChildren();
			}
		// The items are other, the two loaded URLs and new once; the key gains only url3, so a
		// repeat, an already stored URL and empty text add nothing.
		Assert.Equal(4, box.Items.Count);
		Assert.Equal(new[] { "url1=http://url1/", "url2=http://url2/", "url3=http://new/" }, Values(key));
	}

	[Fact]
	public void DesignerTouchesNeitherShellNorRegistry()
	{
		string key = Key(Registry.CurrentUser, "designer", "url1"), shell;
		URLComboBox box = new URLComboBox { MRUKey = key, Site = new DesignSite() };
		using(Form form = Show(box, out shell))
		{
			box.Text = "http://new/";
			form.ValidateChildren();
		}
		// In design mode nothing is written to standard error, no list is loaded, and the new text
		// is neither added nor stored.
		Assert.Empty(shell);
		Assert.Empty(box.Items);
		Assert.Equal(new[] { "url1=http://url1/" }, Values(key));
	}

	[Fact]
	public void HiveEmptyKeyAndMissingKey()
	{
		URLComboBox machine = new URLComboBox { MRUKeyHive = MRUKeyHive.LocalMachine, MRUKey = Key(Registry.LocalMachine, "hive", "url1") };
		string shell;
		using(Show(machine, out shell)) Assert.Equal(new object[] { "http://url1/" }, machine.Items.Cast<object>());

		foreach(string key in new[] { "", Root + "missing" })
		{
			URLComboBox box = new URLComboBox { MRUKey = key };
			using(Form form = Show(box, out shell))
			{
				Assert.Empty(box.Items);
				box.Text = "http://new/";
				form.ValidateChildren();
			}
			// With an empty or missing key the text still joins the list but is not stored.
			Assert.Single(box.Items);
		}
		// Neither the hive itself (an empty key) nor a key that does not exist is written.
		Assert.Null(Registry.CurrentUser.GetValue("url1"));
		Assert.Null(Registry.CurrentUser.OpenSubKey(Root + "missing"));
	}
}
