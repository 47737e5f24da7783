namespace Lib.Types {
	/// <summary>
	/// Thrown when the user stops long-running work.
	/// </summary>
	public class CanceledException : System.Exception {
		public CanceledException() { }
	}
}
