namespace de.torriren.nchannel
{
	/// <summary>
	/// Numeric Windows Sockets error codes, matched against socket error numbers when interpreting
	/// failures. The values must stay as the platform defines them, because they are compared with
	/// codes reported at runtime and are not chosen by this library.
	/// </summary>
	enum WinsockErrorCode: int
	{
		/// <summary>
		/// Invalid handle.
		/// </summary>
		WsaInvalidHandle = 6,

		/// <summary>
		/// Insufficient memory available.
		/// </summary>
		WsaNotEnoughMemory = 8,

		/// <summary>
		/// One or more parameters are invalid.
		/// </summary>
		WsaInvalidParameter = 87,

		/// <summary>
		/// Overlapped operation aborted.
		/// </summary>
		WsaOperationAborted = 995,

		/// <summary>
		/// Overlapped I/O event object not in signaled state.
		/// </summary>
		WsaIoIncomplete = 996,
		/// <summary>
		/// Overlapped operations will complete later.
		/// </summary>
		WsaIoPending = 997,
		/// <summary>
		/// Interrupted function call.
		/// </summary>
		WsaeInterrupted = 10004,
		/// <summary>
		/// File handle is not valid.
		/// </summary>
		WsaeBadFile = 10009,
		/// <summary>
		/// Permission denied.
		/// </summary>
		WsaeAccess = 10013,
		/// <summary>
		/// Bad address.
		/// </summary>
		WsaeFault = 10014,
		/// <summary>
		/// Invalid argument.
		/// </summary>
		WsaeInvalid = 10022,
		/// <summary>
		/// Too many open files.
		/// </summary>
		WsaeTooManyFiles = 10024,
		/// <summary>
		/// Resource temporarily unavailable.
		/// </summary>
		WsaeWouldBlock = 10035,
		/// <summary>
		/// Operation now in progress.
		/// </summary>
		WsaeInProgress = 10036,
		/// <summary>
		/// Operation already in progress.
		/// </summary>
		WsaeAlreadyInProgress = 10037,
		/// <summary>
		/// Not a socket.
		/// </summary>
		WsaeNotSocket = 10038,
		/// <summary>
		/// Destination address required.
		/// </summary>
		WsaeDestAddressRequired = 10039,
		/// <summary>
		/// Message too long.
		/// </summary>
		WsaeMessageSize = 10040,
		/// <summary>
		/// Protocol wrong type for socket.
		/// </summary>
		WsaeProtocolType = 10041,
		/// <summary>
		/// Bad protocol option.
		/// </summary>
		WsaeNoProtocolOption = 10042,
		/// <summary>
		/// Protocol not supported.
		/// </summary>
		WsaeProtocolNotSupported = 10043,
		/// <summary>
		/// Socket type not supported.
		/// </summary>
		WsaeSocketNotSupported = 10044,
		/// <summary>
		/// Operation not supported.
		/// </summary>
		WsaeOperationNotSupported = 10045,
		/// <summary>
		/// Protocol family not supported.
		/// </summary>
		WsaeProtocolFamilyNotSupported = 10046,
		/// <summary>
		/// Address family not supported by protocol family.
		/// </summary>
		WsaeAddressFamilyNotSupported = 10047,
		/// <summary>
		/// Address already in use.
		/// </summary>
		WsaeAddressAlreadyInUse = 10048,
		/// <summary>
		/// Cannot assign requested address.
		/// </summary>
		WsaeAddressNotAvailable = 10049,
		/// <summary>
		/// Network is down.
		/// </summary>
		WsaeNetworkIsDown = 10050,
		/// <summary>
		/// Network is unreachable.
		/// </summary>
		WsaeNetworkUnreachable = 10051,
		/// <summary>
		/// Network dropped connection on reset.
		/// </summary>
		WsaeNetworkReset = 10052,
		/// <summary>
		/// Software caused connection abort.
		/// </summary>
		WsaeConnectionAborted = 10053,
		/// <summary>
		/// Connection reset by peer.
		/// </summary>
		WsaeConnectionReset = 10054,
		/// <summary>
		/// No buffer space available.
		/// </summary>
		WsaeNoBuffer = 10055,
		/// <summary>
		/// Socket is already connected.
		/// </summary>
		WsaeIsConnected = 10056,
		/// <summary>
		/// Socket is not connected.
		/// </summary>
		WsaeNotConnected = 10057,
		/// <summary>
		/// Cannot send after socket shutdown.
		/// </summary>
		WsaeSocketIsShutdown = 10058,
		/// <summary>
		/// Too many references.
		/// </summary>
		WsaeTooManyRefs = 10059,
		/// <summary>
		/// Connection timed out, not responding or established connection failed because connected host has failed to respond.
		/// </summary>
		WsaeTimeout = 10060,
		/// <summary>
		/// Connection refused.
		/// </summary>
		WsaeConnectionRefused = 10061,
		/// <summary>
		/// Cannot translate name.
		/// </summary>
		WsaeLoop = 10062,
		/// <summary>
		/// Name is too long.
		/// </summary>
		WsaeNameTooLong = 10063,
		/// <summary>
		/// Host is down.
		/// </summary>
		WsaeHostDown = 10064,
		/// <summary>
		/// No route to host.
		/// </summary>
		WsaeHostUnreachable = 10065,
		/// <summary>
		/// Directory not empty.
		/// </summary>
		WsaeNotEmpty = 10066,
		/// <summary>
		/// Too many processes.
		/// </summary>
		WsaeProcessLimit = 10067,
		/// <summary>
		/// User quota exceeded.
		/// </summary>
		WsaeUserQuota = 10068,
		/// <summary>
		/// Disk quota exceeded.
		/// </summary>
		WsaeDiskQuota = 10069,
		/// <summary>
		/// Stale file handle reference.
		/// </summary>
		WsaeStale = 10070,
		/// <summary>
		/// Item is remote.
		/// </summary>
		WsaeRemote = 10071,
		/// <summary>
		/// Network subsystem is unavailable.
		/// </summary>
		WsaeSystemNotReady = 10091,
		/// <summary>
		/// Winsock.dll version out of range.
		/// </summary>
		WsaeVersionNotSupported = 10092,
		/// <summary>
		/// Successful WSAStartup not yet performed.
		/// </summary>
		WsaeNotInitialized = 10093,
		/// <summary>
		/// Graceful shutdown in progress.
		/// </summary>
		WsaeDisconnecting = 10101,
		/// <summary>
		/// No more results.
		/// </summary>
		WsaeNoMoreResults = 10102,
		/// <summary>
		/// Call has been canceled.
		/// </summary>
		WsaeCancelled = 10103,
		/// <summary>
		/// Procedure call table is invalid.
		/// </summary>
		WsaeInvalidProcedureCall = 10104,
		/// <summary>
		/// Service provider is invalid.
		/// </summary>
		WsaeInvalidServiceProvider = 10105,
		/// <summary>
		/// Service provider failed to initialize.
		/// </summary>
		WsaeProviderFailedInitialization = 10106,
		/// <summary>
		/// System call failure.
		/// </summary>
		WsaeSystemCallFailure = 10107,
		/// <summary>
		/// Service not found.
		/// </summary>
		WsaeServiceNotFound = 10108,
		/// <summary>
		/// Class type not found.
		/// </summary>
		WsaeTypeNotFound = 10109,
		/// <summary>
		/// No more results.
		/// </summary>
		WsaeLookupNoMoreResults = 10110,
		/// <summary>
		/// Call was canceled.
		/// </summary>
		WsaeLookupCancelled = 10111,
		/// <summary>
		/// Database query was refused.
		/// </summary>
		WsaeDbQueryRefused = 10112,
		/// <summary>
		/// Host not found.
		/// </summary>
		WsaHostNotFound = 11001,
		/// <summary>
		/// A non-authoritative host not found.
		/// </summary>
		WsaTryAgain = 11002,
		/// <summary>
		/// This indicates that a nonrecoverable error occurred during a database lookup.
		/// </summary>
		WsaNoRecovery = 11003,
		/// <summary>
		/// The requested name is valid, but no data of the requested type was found.
		/// </summary>
		WasNoData = 11004
	}
}
