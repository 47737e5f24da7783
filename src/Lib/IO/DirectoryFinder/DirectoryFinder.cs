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

}
