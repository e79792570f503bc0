/*
 * Describes an error-handling sequence as ordered phases, each an attempt count with a wait in
 * milliseconds, read by phase index. Two shared defaults cover connection retries and timeouts.
 */
namespace de.torriren.nchannel
{
	public class ErrorHandlingProtocol
	{
		private readonly ErrorHandlingProtocolPhase[] phases;

		public static readonly ErrorHandlingProtocol DefaultConnectionProtocol = new ErrorHandlingProtocol(
		                  new ErrorHandlingProtocolPhase(3, 2000), // 3 times waiting 2 seconds
		                  new ErrorHandlingProtocolPhase(3, 5000), // then 3 times waiting 5 seconds
		                  new ErrorHandlingProtocolPhase(0, 10000) // then endless attempts waiting each 10 seconds
		                  );

		public static readonly ErrorHandlingProtocol DefaultTimeoutProtocol = new ErrorHandlingProtocol(
		                  new ErrorHandlingProtocolPhase(2, 1000), // 2 times waiting 1 second
		                  new ErrorHandlingProtocolPhase(2, 5000)  // then 2 times waiting 5 seconds
		                  );

		public ErrorHandlingProtocol(params ErrorHandlingProtocolPhase[] phases)
		{
			// The params array is kept as given, and with no arguments Count is 0.
			this.phases = phases;
		}

		public int Count
        {
            get { return phases.Length; }
		}

		public ErrorHandlingProtocolPhase this[int phase]
        {
            // An index outside 0 to Count-1 throws IndexOutOfRangeException from the array.
            get { return phases[phase]; }
		}
	}
}
