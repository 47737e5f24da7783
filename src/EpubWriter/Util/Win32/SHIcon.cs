/*
 * Supplies small shell icons for file names, one per extension, as WPF bitmaps. GetIcon looks up
 * the lower-cased extension in a static cache and calls CreateIcon only on a miss. CreateIcon asks
 * the shell through SHGetFileInfo and copies the icon into a frozen BitmapSource. If that fails,
 * it returns a blank image of the same size.
 */
namespace EpubWriter.Util.Win32 {
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Runtime.InteropServices;

	public static class SHIcon {
		/// <summary>
		/// Sequential Unicode layout so the struct matches what SHGetFileInfo fills in; the size
		/// passed to that call comes from this layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct SHFILEINFO {
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}
		/// <summary>
		/// With this flag the shell goes by the name's extension and does not need the file to
		/// exist.
		/// </summary>
		private static readonly uint SHGFI_USEFILEATTRIBUTES = 0x000000010;
		private static readonly uint SHGFI_ICON = 0x000000100;
		private static readonly uint SHGFI_SMALLICON = 0x000000001;

		[DllImport( "shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);
		[DllImport( "user32.dll", SetLastError = true)]
		private static extern bool DestroyIcon(IntPtr hIcon);

		private static readonly int SmallIconWidth = (int)SystemParameters.SmallIconWidth;
		private static readonly int SmallIconHeight = (int)SystemParameters.SmallIconHeight;
		/// <summary>
		/// Keyed by lower-cased extension, so the first path seen for an extension sets its icon
		/// for the rest of the run.
		/// </summary>
		private static readonly Dictionary<string, BitmapSource> icons = new Dictionary<string, BitmapSource>();

		public static BitmapSource GetIcon(string path) {
			string ext = Path.GetExtension(path).ToLower();
			if( !icons.ContainsKey(ext) ) {
				icons[ext] = CreateIcon(path);
            }
			return icons[ext];
		}

		private static BitmapSource CreateIcon(string path) {

			BitmapSource icon = null;
			if( !string.IsNullOrEmpty(Path.GetExtension(path)) ) {
				SHFILEINFO shFileInfo = new SHFILEINFO();
				SHGetFileInfo(path, 0, ref shFileInfo, (uint)Marshal.SizeOf(shFileInfo), SHGFI_ICON | SHGFI_SMALLICON | SHGFI_USEFILEATTRIBUTES);
				if( shFileInfo.hIcon != IntPtr.Zero ) {
					try {
						// The bitmap is copied from the handle, so the handle is destroyed in
						// finally even if the copy throws. Freezing makes the bitmap read-only and
						// usable across threads.
						icon = Imaging.CreateBitmapSourceFromHIcon(shFileInfo.hIcon, new Int32Rect(0, 0, SmallIconWidth, SmallIconHeight), BitmapSizeOptions.FromEmptyOptions());
						if( icon.CanFreeze ) {
							icon.Freeze();
						}
					} finally {
						DestroyIcon(shFileInfo.hIcon);
					}
				}
			}
			// Reached for a name without an extension or when the shell gives no icon. A new
			// WriteableBitmap starts with zeroed pixels, which are fully transparent in Pbgra32.
			if( icon == null ) {
				icon = new WriteableBitmap(SmallIconWidth, SmallIconHeight, 96, 96, PixelFormats.Pbgra32, null);
				if( icon.CanFreeze ) {
					icon.Freeze();
				}
			}

			return icon;
		}
	}
}
