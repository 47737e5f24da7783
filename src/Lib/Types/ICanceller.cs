/*
 * Lets long-running work poll QueryCancel to ask whether it should stop.
 */
namespace Lib.Types {
	public interface ICanceller {
		bool QueryCancel();
	}
}
