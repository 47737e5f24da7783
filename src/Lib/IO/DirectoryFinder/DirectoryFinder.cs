namespace Lib.IO.DirectoryFinder {
	public delegate void DirectoryFinderEventHandler( object sender, DirectoryFinderEventArgs e );
	/// <summary>
	/// The flag is passed by ref so a handler can set it to skip a directory or to cancel.
	/// </summary>
	public delegate void FindDirEventHandler( object sender, DirectoryFinderEventArgs e, ref bool skip );
	public delegate void FindFileEventHandler( object sender, DirectoryFinderEventArgs e, ref bool cancel );
	public delegate void ExitDirEventHandler( object sender, DirectoryFinderEventArgs e, ref bool cancel );
	/// <summary>
	/// End only reports whether the search was canceled; it cannot change that.
	/// </summary>
	public delegate void EndEventHandler( object sender, DirectoryFinderEventArgs e, bool canceled );

	public interface IDirectoryFinder {
		event DirectoryFinderEventHandler Start;
		event FindDirEventHandler FindDir;
		event FindFileEventHandler FindFile;
		event ExitDirEventHandler ExitDir;
		event EndEventHandler End;
		string SearchPattern { get; set; }
		void FindStart(string name);
	}

	public class DirectoryFinderEventArgs : System.EventArgs {
		/// <summary>
		/// The full path of the directory or file reported.
		/// </summary>
		public string Path { get; }

		public DirectoryFinderEventArgs( string path ) {
			Path = path;
		}
	}

	/// <summary>
	/// Walks a directory tree depth first. In each directory the files come first, then the
	/// subdirectories, each in ordinal order of their names. FindDir and ExitDir are raised for
	/// the directories below the start directory only; Start and End carry the start directory.
	/// </summary>
	public class DirectoryFinder : IDirectoryFinder {
		public event DirectoryFinderEventHandler Start;
		public event FindDirEventHandler FindDir;
		public event FindFileEventHandler FindFile;
		public event ExitDirEventHandler ExitDir;
		public event EndEventHandler End;

		/// <summary>
		/// A regular expression tested against each file name; null or empty takes every file.
		/// </summary>
		public string SearchPattern { get; set; }

		public void FindStart( string name ) {
			var args = new DirectoryFinderEventArgs(name);
			Start?.Invoke(this, args);
			var regex = string.IsNullOrEmpty(SearchPattern) ? null : new System.Text.RegularExpressions.Regex(SearchPattern);
			bool canceled = !Walk(name, regex);
			End?.Invoke(this, args, canceled);
		}

		/// <summary>
		/// Returns false once a handler has canceled the search.
		/// </summary>
		private bool Walk( string dir, System.Text.RegularExpressions.Regex regex ) {
			var files = System.IO.Directory.GetFiles(dir);
			System.Array.Sort(files, System.StringComparer.Ordinal);
			foreach( var file in files ) {
				if( regex != null && !regex.IsMatch(System.IO.Path.GetFileName(file)) ) {
					continue;
				}
				bool cancel = false;
				FindFile?.Invoke(this, new DirectoryFinderEventArgs(file), ref cancel);
				if( cancel ) {
					return false;
				}
			}
			var dirs = System.IO.Directory.GetDirectories(dir);
			System.Array.Sort(dirs, System.StringComparer.Ordinal);
			foreach( var sub in dirs ) {
				var args = new DirectoryFinderEventArgs(sub);
				bool skip = false;
				FindDir?.Invoke(this, args, ref skip);
				if( skip ) {
					continue;
				}
				if( !Walk(sub, regex) ) {
					return false;
				}
				bool cancel = false;
				ExitDir?.Invoke(this, args, ref cancel);
				if( cancel ) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reports each directory (true) and each file whose name matches pattern (false) below
		/// dir, by full path; dir itself is not reported.
		/// </summary>
		public static void FindDirectoriesAndFiles( string dir, string pattern, System.Action<bool, string> action ) {
			var finder = new DirectoryFinder { SearchPattern = pattern };
			finder.FindDir += ( object sender, DirectoryFinderEventArgs e, ref bool skip ) => action(true, e.Path);
			finder.FindFile += ( object sender, DirectoryFinderEventArgs e, ref bool cancel ) => action(false, e.Path);
			finder.FindStart(dir);
		}
	}

}
