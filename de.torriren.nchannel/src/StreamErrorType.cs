/*
 * Classifies a stream failure as a timeout, an interruption or a destruction.
 */
namespace de.torriren.nchannel
{
	public enum StreamErrorType
	{
		Timeout,
		Interruption,
		Destruction
	}
}
