/*
 * A combo box that turns on shell autocomplete for its edit part and keeps a list of recently
 * typed entries in the registry, stored as values named url1, url2 and so on under a configurable
 * key and hive. When the handle is created, the shell autocomplete call is applied to the edit
 * child and the saved entries are loaded into Items. When the control is validated, new non-empty
 * text is added to Items and written under the next free name. Registry errors are traced and
 * ignored. Flags is read only when the handle is created, so later changes take effect only after
 * the handle is recreated.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Windows_Forms
{
	/// <summary>
	/// GetMRUKey only opens a key for these two values; any other value gives null.
	/// </summary>
	public enum MRUKeyHive
	{
		CurrentUser = 0x01, LocalMachine = 0x02
	}

	public class URLComboBox : ComboBox
	{
		#region private fields
		private AutoCompleteFlags _flags = AutoCompleteFlags.FileSystem | AutoCompleteFlags.URLHistory | AutoCompleteFlags.URLMRU;
		private string _mruKey = @"Software\Microsoft\Internet Explorer\TypedURLs";
		private MRUKeyHive _mruKeyHive = MRUKeyHive.CurrentUser;
		#endregion

		#region constructors
		public URLComboBox()
		{
		}
		#endregion

		#region private funcs
		/// <summary>
		/// Returns null when the key name is empty, when the key does not exist, or when the hive
		/// is unknown. The caller must close the returned key.
		/// </summary>
		private RegistryKey GetMRUKey(bool writable)
		{
			if(_mruKey.Length == 0) return null;
			RegistryKey baseKey = null;
			switch(_mruKeyHive)
			{
					case MRUKeyHive.LocalMachine:
						baseKey = Registry.LocalMachine.OpenSubKey(_mruKey, writable);
						break;
					case MRUKeyHive.CurrentUser:
						baseKey = Registry.CurrentUser.OpenSubKey(_mruKey, writable);
						break;
			}
			return baseKey;
		}

		private void TraceIgnoredError(Exception e)
		{
			Trace.WriteLine(e.Message);
			Trace.WriteLine(e.StackTrace);
		}

		private void MRUFill()
		{
			// The registry is not touched in the designer, and a recreated handle keeps the
			// items that were loaded already.
			if(DesignMode || RecreatingHandle) return;

			RegistryKey baseKey = null;
			try
			{
				// Value names are 1-based, so loading starts at url1.
				int count = 1;
				string keyFormat = "url{0}";
				object defaultValue = string.Empty;
				object url;
				baseKey = GetMRUKey(false);
				if(baseKey != null)
				{
					// GetValue returns the same defaultValue object when a name is missing, so the
					// reference comparison ends the loop at the first gap. With url1, url2 and
					// url4 present, only two items are loaded.
					while((url = baseKey.GetValue(string.Format(keyFormat, count), defaultValue)) != defaultValue)
					{
						Items.Add(url);
						count++;
					}
				}
			}
			catch(Exception e)
			{
				TraceIgnoredError(e);
			}
			finally
			{
				if(baseKey != null) baseKey.Close();
			}
		}
		#endregion

		#region public props
		[Description("Gets or sets the auto complete flags")]
		public AutoCompleteFlags Flags
		{
			get
			{
				return _flags;
			}
			set
			{
				_flags = value;
			}
		}
		[Description("The registry key name where the combo box maintains MRU list")]
		public string MRUKey
		{
			get
			{
				return _mruKey;
			}
			set
			{
				_mruKey = value;
			}
		}
		[Description("The registry hive where the combo box maintains MRU list")]
		public MRUKeyHive MRUKeyHive
		{
			get
			{
				return _mruKeyHive;
			}
			set
			{
				_mruKeyHive = value;
			}
		}
		#endregion

		#region public funcs
		protected override void OnValidated(EventArgs e)
		{
			if(DesignMode) return;
			RegistryKey baseKey = null;
			// Text already in Items is neither added again nor saved, which keeps the registry
			// list free of duplicates.
			if(Text.Length > 0 && Items.IndexOf(Text) == -1 )
			{
				Items.Add(Text);
				try
				{
					baseKey = GetMRUKey(true);
					// The text is stored under the first missing name, where loading stops, so with
					// url1 to url3 in the key the new text is stored as url4.
					int count = 1;
					while(baseKey != null && baseKey.GetValue(string.Format("url{0}", count)) != null) count++;
					if(baseKey != null) baseKey.SetValue(string.Format("url{0}", count), Text);
				}
				catch(Exception ex)
				{
					TraceIgnoredError(ex);
				}
				finally
				{
					if(baseKey != null) baseKey.Close();
				}
			}
			base.OnValidated(e);
		}
		protected override void OnHandleCreated(EventArgs e)
		{
			// The base call runs first so that Handle refers to the new native control.
			base.OnHandleCreated (e);
			if(DesignMode) return;
			ComboBoxInfo cbInfo = new ComboBoxInfo();
			// The Win32 call requires cbSize to be set before it can fill the structure.
			cbInfo.cbSize = Marshal.SizeOf(cbInfo);
			if(UnManagedMethods.GetComboBoxInfo(Handle, ref cbInfo))
			{
				// The flags are cast through int, so AutoAppendForceOff, which is negative as an
				// int, still passes its top bit.
				UnManagedMethods.SHAutoComplete(cbInfo.hwndEdit, (IntPtr)(int)_flags);
			}
			MRUFill();
		} 
		#endregion
	}

	#region unmanaged methods
	/// <summary>
	/// Native entry points used to find the combo box's edit window and to attach autocomplete to
	/// it.
	/// </summary>
	class UnManagedMethods
	{
		[DllImport("User32.dll", EntryPoint="GetComboBoxInfo")]
		internal static extern bool GetComboBoxInfo(IntPtr hwndCombo, ref ComboBoxInfo info);
		[DllImport("Shlwapi.dll", EntryPoint="SHAutoComplete")]
		internal static extern void SHAutoComplete(IntPtr hwnd, IntPtr flags);
	}
	#endregion

	#region AutoCompleteFlags
	[Flags]
	public enum AutoCompleteFlags
	{
		FileSystem		= 0x01,
		URLHistory		= 0x02,
		URLMRU			= 0x04,
		UseTab			= 0x08,
		FileSystemOnly	= 0x10,
		FileSystemDirs	= 0x20,

		AutoSuggestForceOn		= 0x10000000,
		AutoSuggestForceOff		= 0x20000000,
		AutoAppendForceOn		= 0x40000000,
		/// <summary>
		/// The unchecked cast is needed because 0x80000000 is outside the range of int, the enum's
		/// underlying type.
		/// </summary>
		AutoAppendForceOff		= unchecked( (int)0x80000000 )
	}
	#endregion

	#region struct Rect
	[StructLayout(LayoutKind.Sequential)]
	internal struct Rect
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}
	#endregion

	#region struct ComboBoxInfo
	/// <summary>
	/// The sequential layout follows the native field order, so hwndEdit receives the edit child
	/// handle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct ComboBoxInfo
	{
		public int cbSize;
		public Rect rcItem;
		public Rect rcButton;
		public int stateButton;
		public IntPtr hwndCombo;
		public IntPtr hwndEdit;
		public IntPtr hwndList;
	}
	#endregion
}
