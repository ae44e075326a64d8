using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Windows_Forms;

namespace Example
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			URLComboBox urlBox = new URLComboBox();
			urlBox.Dock = DockStyle.Top;
			// On Windows the browser keeps the typed-URL key; the control only opens it.
			Registry.CurrentUser.CreateSubKey(urlBox.MRUKey).Close();

			Button go = new Button();
			go.Text = "Go";
			go.Dock = DockStyle.Bottom;

			Form form = new Form();
			form.Text = "URLComboBox";
			form.ClientSize = new System.Drawing.Size(300, 60);
			form.Controls.Add(urlBox);
			form.Controls.Add(go);
			Application.Run(form);
		}
	}
}
