/*
 * Callback shapes for stream creation: a success handler with name, stream and provider info, an
 * error handler with a temporary or permanent classification, and a failed-wait handler.
 */
using System;
using System.IO;

namespace de.torriren.nchannel
{
	public delegate void StreamCreationHandler(string name, Stream stream, object providerInfo);

	public enum StreamCreationErrorType
    {
		TemporaryUnavailability,
		PermanentUnavailability
	}

	public delegate void StreamCreationErrorHandler(StreamCreationErrorType type, string message, Exception ex);

	public delegate void WaitingForStreamFailedHandler(string message, Exception ex);
}
