/*
 * Event ids for NCTrace, cast to int as the TraceSource event id. Values are implicit: Unknown is
 * 0 and each later member is one more than the one before it. Inserting or reordering members
 * therefore shifts the id of every member after it, which matters wherever logs are filtered by
 * number. Members are grouped by component: client channel, server channel, transmitter, receiver,
 * connection and TCP providers.
 */
namespace de.torriren.nchannel
{
	internal enum TraceEventIds
    {
		Unknown = 0,

		ChannelExceptionOnEvent,

		/// <summary>
		/// Counting from Unknown = 0 and ChannelExceptionOnEvent = 1, ClientChannelCreated is 2,
		/// ClientChannelDisposed is 3 and ClientChannelStart is 4.
		/// </summary>
		ClientChannelCreated,
		ClientChannelDisposed,

		ClientChannelStart,
		ClientChannelStop,

		ClientChannelSend,

		ClientChannelTransmissionSucceeded,
		ClientChannelTransmissionFailed,

		ClientChannelMessageReceived,

		/// <summary>
		/// ClientChannel logs the first of this pair at Info with only the error type. The Details
		/// id goes to Verbose with message and exception, so details disappear where VERBOSE is
		/// undefined.
		/// </summary>
		ClientChannelStreamCreationError,
		ClientChannelStreamCreationErrorDetails,

		ClientChannelNoticedInterruption,
		ClientChannelInitiatingReconnect,

		/// <summary>
		/// NoticeDestruction picks one of these three ids depending on whether the connection was
		/// closed and whether it is revived.
		/// </summary>
		ClientChannelNoticedConnectionClosed,
		ClientChannelReconnectClosedConnection,

		ClientChannelNoticedDestruction,

		ClientChannelDisposeConnection,

		/// <summary>
		/// The server-channel block follows the same create, start, send, result and notice pattern
		/// as the client block above it.
		/// </summary>
		ServerChannelCreated,
		ServerChannelDisposed,

		ServerChannelStart,
		ServerChannelStop,
		
		ServerChannelSend,
		
		ServerChannelInvalidSendAttempt,

		ServerChannelCloseConnection,
		ServerChannelCloseAllConnections,

		ServerChannelConnectionEstablished,

		ServerChannelTransmissionSucceeded,
		ServerChannelTransmissionFailed,

		ServerChannelMessageReceived,

		ServerChannelStreamCreationFailed,
		ServerChannelStreamCreationFailedDetails,

		ServerChannelNoticedInterruption,
		ServerChannelNoticedDestruction,
		
		/// <summary>
		/// Transmitter and receiver steps each come as a start id with succeeded, failed and
		/// failed-details ids, so a step's ids are adjacent numbers.
		/// </summary>
		TransmitterWriteHeader,
		TransmitterWriteHeaderSucceeded,
		TransmitterWriteHeaderFailed,
		TransmitterWriteHeaderFailedDetails,
		
		TransmitterBeginWrite,
		TransmitterBeginWriteSucceeded,
		TransmitterBeginWriteFailed,
		TransmitterBeginWriteFailedDetails,
		
		TransmitterWriteCallback,
		TransmitterWriteSucceeded,
		TransmitterWriteFailed,
		TransmitterWriteFailedDetails,
		
		TransmitterStreamDisposedWhileTransmission,
		
		ReceiverStartReceiving,
		ReceiverStopReceiving,
		
		ReceiverBeginReadHeader,
		ReceiverBeginReadHeaderSucceeded,
		ReceiverBeginReadHeaderFailed,
		ReceiverBeginReadHeaderFailedDetails,
		
		ReceiverReadHeaderCallback,
		ReceiverReadHeaderSucceeded,
		ReceiverReadHeaderFailed,
		ReceiverReadHeaderFailedDetails,
		ReceiverHeaderIncomplete,
		ReceiverHeaderInvalid,
		
		ReceiverBeginReadPayload,
		ReceiverBeginReadPayloadSucceeded,
		ReceiverBeginReadPayloadFailed,
		ReceiverBeginReadPayloadFailedDetails,
		
		ReceiverReadPayloadCallback,
		ReceiverReadPayloadSucceeded,
		ReceiverReadPayloadFailed,
		ReceiverReadPayloadFailedDetails,
		ReceiverPayloadReadAlong,
		
		ReceiverPayloadComplete,
		
		ReceiverStreamDisposedDuringReception,
		
		ConnectionTransmitterSend,

		ConnectionObjectEncoding,
		ConnectionObjectEncodingSucceeded,
		ConnectionObjectEncodingFailed,
		
		ConnectionObjectDecoding,
		ConnectionObjectDecodingSucceeded,
		ConnectionObjectDecodingFailed,
		
		ConnectionNoticeTemporaryUnavailability,
		ConnectionHealthStreamCreationErrorPhase,

		ConnectionNoticeTransmissionError,
		ConnectionNoticeReceptionError,
		
		ConnectionTimeout,
		ConnectionHealthTimeoutPhase,
		ConnectionTimeoutCausesInterruption,
		ConnectionTimeoutProtocolReset,
		
		ConnectionHealthInterruptionPhase,
		ConnectionInterruptionCausesDestruction,
		ConnectionInterruptionProtocolReset,
		
		ConnectionTransmitterSendClosingAnnouncement,
		ConnectionClosingAnnouncementSucceeded,
		ConnectionClosingAnnouncementFailed,
		ConnectionClosingAnnouncementFailedDetails,
		
		ConnectionReceivedClosingAnnouncement,
		ConnectionClosedByClosingAnnouncement,

		/// <summary>
		/// TCP provider ids cover connect, accept, listener start and stop, and stream disposal for
		/// client and server.
		/// </summary>
		TcpClientConnectionProviderBeginConnect,
		TcpClientConnectionProviderBeginConnectSucceeded,
		TcpClientConnectionProviderInvalidPortNumber,
		TcpClientConnectionProviderInvalidHost,
		TcpClientConnectionProviderSecurityException,
		TcpClientConnectionProviderSocketException,

		TcpClientConnectionProviderConnectCallback,
		TcpClientConnectionProviderConnectSuceeded,
		TcpClientConnectionProviderConnectFailed,
		
		TcpClientConnectionProviderDisposingStream,
		
		TcpServerConnectionProviderCreatingListener,
		TcpServerConnectionProviderListenerCreated,
		TcpServerConnectionProviderInvalidPortNumber,
		
		TcpServerConnectionProviderStartingListener,
		TcpServerConnectionProviderStartingListenerSucceeded,
		TcpServerConnectionProviderStartingListenerFailed,

		TcpServerConnectionProviderBeginAcceptConnection,
		TcpServerConnectionProviderBeginAcceptConnectionSuceeded,
		TcpServerConnectionProviderBeginAcceptConnectionFailed,

		TcpServerConnectionProviderAcceptConnectionCallback,
		TcpServerConnectionProviderAcceptConnectionSucceeded,
		TcpServerConnectionProviderAcceptConnectionFailed,
		TcpServerConnectionProviderListenerDisposed,

		TcpServerConnectionProviderDisposingStream,
		
		TcpServerConnectionProviderStoppingListener,
		TcpServerConnectionProviderStoppingListenerSucceeded,
		TcpServerConnectionProviderStoppingListenerFailed,
		TcpServerConnectionProviderStoppingListenerFailedDetails,
		TcpServerConnectionProviderClosingLastMinuteConnection,
		
		/// <summary>
		/// The last member; appending new ids after it leaves every existing number unchanged.
		/// </summary>
		TcpErrorInterpreter
	}
}
