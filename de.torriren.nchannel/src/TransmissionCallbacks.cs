/*
 * Internal callbacks that report one transmission, identified by its handle, as succeeded or
 * failed with a message and cause.
 */
using System;

namespace de.torriren.nchannel
{
	delegate void TransmissionSucceededCallback(object transmissionHandle);

	delegate void TransmissionFailedCallback(object transmissionHandle, string message, Exception cause);
}
