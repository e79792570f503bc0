/*
 * Manages one link of a channel: it attaches a stream to a Transmitter and Receiver, encodes
 * outgoing objects with the channel's ObjectCodec and raises decoded incoming objects as
 * MessageReceived events. Send outcomes return through transmitter callbacks as TransmissionResult
 * events. I/O errors are classified by the provider's ErrorInterpreter and escalated through
 * protocol states in ConnectionHealth: exhausted timeout retries become interruptions, exhausted
 * interruption retries become destruction, and the channel hears of either through
 * NoticeInterruption or NoticeDestruction. After a closing announcement, sent or received, later
 * errors or invalid data destroy the connection instead of retrying.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace de.torriren.nchannel
{
    /// <summary>
    /// Created by a ChannelBase and reporting back to it; it holds no stream until the first
    /// SetStream call.
    /// </summary>
    internal class Connection : IConnection, IDisposable
    {
        /// <summary>
        /// The stream in use, or null before the first SetStream and after Dispose; only SetStream
        /// replaces it, so the receiver, the transmitter and provider disposal stay in step.
        /// </summary>
        private Stream stream;

        
        
        
        /// <summary>
        /// Sends encoded data and closing announcements over the current stream; SetStream hands it
        /// each new stream and it reports back through this connection's callbacks.
        /// </summary>
        private readonly Transmitter transmitter;

        
        
        
        /// <summary>
        /// Reads from the current stream; it is restarted after each delivered block, after a
        /// closing announcement and after reception timeouts.
        /// </summary>
        private readonly Receiver receiver;
        
        
        /// <summary>
        /// Backing delegate of TransmissionResult; the send callbacks invoke it directly.
        /// </summary>
        private EventHandler<TransmissionResultEventArgs> transmissionResult;

        
        
        
        public event EventHandler<TransmissionResultEventArgs> TransmissionResult
        {
            add
            {
                EventHandler<TransmissionResultEventArgs> old = transmissionResult;
                EventHandler<TransmissionResultEventArgs> comparand;
                // Lock-free subscription: if another thread changed the delegate between the read
                // and CompareExchange, the returned value differs from comparand and the combine
                // is retried, so no concurrent add or remove is lost.
                do
                {
                    comparand = old;
                    EventHandler<TransmissionResultEventArgs> value2 = (EventHandler<TransmissionResultEventArgs>)Delegate.Combine(comparand, value);
                    old = Interlocked.CompareExchange(ref transmissionResult, value2, comparand);
                }
                while (old != comparand);
            }

            remove
            {
                EventHandler<TransmissionResultEventArgs> old = transmissionResult;
                EventHandler<TransmissionResultEventArgs> comparand;
                do
                {
                    comparand = old;
                    // Same compare-and-swap loop as add; removing a handler that was never added
                    // returns the list unchanged, so the loop ends after one uncontended pass.
                    EventHandler<TransmissionResultEventArgs> value2 = (EventHandler<TransmissionResultEventArgs>)Delegate.Remove(comparand, value);
                    old = Interlocked.CompareExchange(ref transmissionResult, value2, comparand);
                }
                while (old != comparand);
            }
        }

        
        
        
        
        /// <summary>
        /// Backing delegate of MessageReceived, invoked by DataHandler for each successfully
        /// decoded object.
        /// </summary>
        private EventHandler<MessageEventArgs> messageReceived;

        
        
        
        public event EventHandler<MessageEventArgs> MessageReceived
        {
            add
            {
                EventHandler<MessageEventArgs> old = messageReceived;
                EventHandler<MessageEventArgs> comparand;
                // Same compare-and-swap pattern as TransmissionResult, applied to the message
                // delegate.
                do
                {
                    comparand = old;
                    EventHandler<MessageEventArgs> value2 = (EventHandler<MessageEventArgs>)Delegate.Combine(comparand, value);
                    old = Interlocked.CompareExchange(ref messageReceived, value2, comparand);
                }
                while (old != comparand);
            }

            remove
            {
                EventHandler<MessageEventArgs> old = messageReceived;
                EventHandler<MessageEventArgs> comparand;
                do
                {
                    comparand = old;
                    EventHandler<MessageEventArgs> value2 = (EventHandler<MessageEventArgs>)Delegate.Remove(comparand, value);
                    old = Interlocked.CompareExchange(ref messageReceived, value2, comparand);
                }
                while (old != comparand);
            }
        }

        private string name;

        
        
        
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        private ConnectionSettings settings;

        
        
        
        public ConnectionSettings Settings
        {
            get { return settings; }
            private set { settings = value; }
        }

        private ChannelBase channel;

        
        
        
        public ChannelBase Channel
        {
            get { return channel; }
            private set { channel = value; }
        }

        /// <summary>
        /// Opaque per-stream value from the provider, handed back unchanged to
        /// ConnectionProvider.DisposeStream when the stream is replaced; the TCP client provider
        /// supplies its TcpClient here.
        /// </summary>
        private object providerInfo;

        
        
        
        private object ProviderInfo
        {
            get { return providerInfo; }
            set { providerInfo = value; }
        }

        
        
        public Stream Stream
        {
            [DebuggerStepThrough]
            get
            {
                return stream;
            }
        }

        /// <summary>
        /// Holds the error counters, protocol states and the closed, destroyed and stream-alive
        /// flags that drive the escalation decisions below.
        /// </summary>
        private ConnectionHealth health;

        
        
        
        public ConnectionHealth Health
        {
            get { return health; }
            private set { health = value; }
        }

        /// <summary>
        /// Only sets up state: the stream stays null and IsStreamAlive false until SetStream
        /// delivers a real stream.
        /// </summary>
        internal Connection(ChannelBase channel, string name, ConnectionSettings settings)
        {
            Channel = channel;
            Name = name;
            Settings = settings;
            Health = new ConnectionHealth(this) { IsStreamAlive = false };
            transmitter = new Transmitter(this);
            receiver = new Receiver(this);
        }

        
        
        
        public override string ToString()
        {
            return Name;
        }

        
        
        
        
        
        
        
        
        
        
        
        
        /// <summary>
        /// Swaps the connection onto a new stream, or detaches it when newStream is null. Receiving
        /// on the old stream is stopped before the provider disposes it, then IsStreamAlive and the
        /// transmitter follow the new value, and receiving restarts only for a non-null stream. For
        /// example, SetStream(s2, info2) while s1 is active stops reading s1, disposes s1 with its
        /// own saved provider info, stores s2 and info2, and starts reading s2.
        /// </summary>
        public void SetStream(Stream newStream, object providerInfo)
        {
            if (IsDisposed) throw new ObjectDisposedException("Connection is disposed.");

            // Passing the current stream again does nothing, so a live stream is never disposed
            // and re-registered onto itself.
            if (stream == newStream) return;
            
            if (stream != null)
            {   // Закрытие старого потока
                // Прекратить прием по старому потоку
                receiver.StopReceiving();
                // Освободить поток
                Channel.ConnectionProvider.DisposeStream(stream, ProviderInfo);
            }

            // Регистрация нового потока
            stream = newStream;
            // Saved so the same provider value accompanies this stream when it is later disposed.
            ProviderInfo = providerInfo;

            // Кодирование состояния протокола
            Health.IsStreamAlive = (stream != null);
            if (stream != null)
            {   // Восстановлено реальное подключение
                // Only a real stream clears the stream creation error protocol; the timeout and
                // interruption protocols are cleared separately by ResetHealth on valid traffic.
                Health.StreamCreationErrorProtocolState.Reset();                
            }

            // Обновление трансмиссии
            transmitter.SetStream(stream);

            // Если поток не равен null, то
            if (stream != null)
            {   // Инициирование приема данных
                // Both handlers are passed on every start because the receiver is re-armed from
                // each of them.
                receiver.StartReceiving(stream, DataHandler, ClosingAnnouncementHandler);
            }
        }

        
        
        
        
        
        
        
        
        
        /// <summary>
        /// Decides whether a failed stream creation should be retried: true means try again, false
        /// means give up. Permanent errors return false at once; temporary ones first pass through
        /// the stream creation protocol, which turns them permanent once its retries are used up.
        /// Any other enum value throws ArgumentOutOfRangeException.
        /// </summary>
        internal bool ReconnectAtStreamCreationError(StreamCreationErrorType type)
        {
            NCTrace.Info(TraceEventIds.ConnectionNoticeTransmissionError, "Connection noticed failed connection attempt of type {0} for {1}.", type, Name);

            
            
            

            // For example, a temporary failure while retries remain stays temporary and yields
            // true; the failure that exhausts the protocol comes back as PermanentUnavailability
            // and yields false.
            if (type == StreamCreationErrorType.TemporaryUnavailability)
                type = GetPossibleTemporaryUnavailabilityEffect();

            switch (type)
            {
                case StreamCreationErrorType.TemporaryUnavailability:
                    // Нет подключения, но может быть появится позднее
                    return true;
                case StreamCreationErrorType.PermanentUnavailability:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        /// <summary>
        /// Counts the failure in TotalStreamCreationFailures and notifies the stream creation
        /// protocol state; its IsRetryAllowed after that notification decides between temporary and
        /// permanent.
        /// </summary>
        private StreamCreationErrorType GetPossibleTemporaryUnavailabilityEffect()
        {
            // Подсчитать соединения
            Health.TotalStreamCreationFailures++;
            NCTrace.Info(TraceEventIds.ConnectionNoticeTemporaryUnavailability, "Connection noticed stream creation failure {0} of {1}.", Health.TotalStreamCreationFailures, Name);

            // Найти подходящий стратегический элемент
            ErrorHandlingProtocolState strategy = Health.StreamCreationErrorProtocolState;
            strategy.NotifyError();
            if (strategy.IsRetryAllowed)
            {   // Попробовать снова
                NCTrace.Verbose(TraceEventIds.ConnectionHealthStreamCreationErrorPhase, "Connection stream creation error phase is {0} with {1}/{2} retries and {3}ms wait interval.", 
                    strategy.PhaseNumber, strategy.TryCount, strategy.CurrentMaxRetries, strategy.CurrentWaitInterval);
                return StreamCreationErrorType.TemporaryUnavailability;
            }
            else
            {   // Нет подключения. Отсутствие подключения известно.
                NCTrace.Info(TraceEventIds.ConnectionTimeoutCausesInterruption, "Connection stream creation error {0} causes permanent unavailability of {1}.", Health.TotalStreamCreationFailures, Name);
                return StreamCreationErrorType.PermanentUnavailability;
            }
        }

        
        
        
        /// <summary>
        /// Handles a failed send. The provider's interpreter classifies the IOException; a timeout
        /// is counted by GetTimeoutEffect and either retried on the transmitter or escalated to an
        /// interruption, while interruptions and destruction go to their processing paths.
        /// </summary>
        internal void NoticeFailedTransmission(IOException ex)
        {
            ErrorInterpretation interpretation = Channel.ConnectionProvider.ErrorInterpreter.InterpretTransmissionError(ex);
            NCTrace.Info(TraceEventIds.ConnectionNoticeTransmissionError, "Connection noticed transmission error of type {0} for {1}.", interpretation.Type, Name);

            StreamErrorType def = interpretation.Type;
            // Only transmission timeouts are escalated here; once the timeout protocol's retries
            // are used up, the same timeout is handled as an interruption.
            if (def == StreamErrorType.Timeout) def = GetTimeoutEffect();
            switch (def)
            {
                case StreamErrorType.Timeout:
                    transmitter.Retry();
                    break;
                case StreamErrorType.Interruption:
                    ProcessInterruption();
                    break;
                case StreamErrorType.Destruction:
                    ProcessDestruction();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        
        
        
        /// <summary>
        /// Handles a failed read with the same classification as sends, except that reception
        /// timeouts are not counted or escalated: they only wait the timeout protocol's current
        /// interval and restart receiving.
        /// </summary>
        internal void NoticeFailedReception(IOException ex)
        {
            ErrorInterpretation interpretation = Channel.ConnectionProvider.ErrorInterpreter.InterpretReceptionError(ex);
            NCTrace.Info(TraceEventIds.ConnectionNoticeReceptionError, "Connection noticed reception error of type {0} for {1}.", interpretation.Type, Name);

            switch (interpretation.Type)
            {
                case StreamErrorType.Timeout:
                    {   // Включить ожидание, по истечению таймаута повторить
                        // The delegate reads the Stream property when the timer fires, so
                        // receiving restarts on whatever stream is current at that moment.
                        Action repeat = delegate { receiver.StartReceiving(Stream, DataHandler, ClosingAnnouncementHandler); };
                        RunAfterTimeoutWaitInterval(repeat);
                    }
                    break;
                case StreamErrorType.Interruption:
                    ProcessInterruption();
                    break;
                case StreamErrorType.Destruction:
                    ProcessDestruction();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Without AutoReconnect every interruption destroys the connection. With it,
        /// GetInterruptionEffect returns either Interruption, which hands the connection to the
        /// channel through NoticeInterruption, or Destruction.
        /// </summary>
        private void ProcessInterruption()
        {
            if (!Settings.AutoReconnect)
            {   // Уничтожить
                NCTrace.Verbose(TraceEventIds.ConnectionInterruptionCausesDestruction, "Connection interruption leads to destruction (no auto reconnect) for {0}.", Name);
                ProcessDestruction();
            }
            else
            {   // Проверить состояние протокола
                StreamErrorType e = GetInterruptionEffect();
                if (e == StreamErrorType.Interruption)
                {   // Передать событие провайдеру
                    Channel.NoticeInterruption(this);
                }
                else if (e == StreamErrorType.Destruction)
                {
                    ProcessDestruction();
                }
            }
        }

        /// <summary>
        /// Guards ProcessDestruction so its disposed check and channel notification happen as one
        /// step.
        /// </summary>
        private readonly object destructionLock = new object();

        private void ProcessDestruction()
        {
            // Keeps a disposed connection from notifying the channel again; a notice from another
            // thread (reception error and closing announcement at once) waits and then sees it.
            lock (destructionLock)
            {
                if (IsDisposed) return;
                Channel.NoticeDestruction(this);
            }
        }

        
        
        
        /// <summary>
        /// Called for received data that could not be accepted. Before a closing announcement it
        /// counts InvalidReceptions and is treated as an interruption; after one, the connection is
        /// destroyed at once.
        /// </summary>
        internal void NoticeInvalidReception()
        {
            if (Health.IsClosed)
            {   // Было получено закрывающее объявление, однако, получены данные,
                // следовательно удаленная программа не реагирует
                // на это объявление. Так как локальные программы все 
                // равно больше не хотят пользоваться каналом,
                // то соединение нужно уничтожить.
                NCTrace.Verbose(TraceEventIds.ConnectionClosedByClosingAnnouncement, "Connection invalid reception after closing announcement for {0}, which leads to connection destruction.", Name);
                Channel.NoticeDestruction(this);
            }
            else
            {
                Health.InvalidReceptions++;
                NCTrace.Info(TraceEventIds.ConnectionNoticeReceptionError, "Connection noticed invalid reception {0} causes interruption of {1}.", Health.InvalidReceptions, Name);
                ProcessInterruption();
            }
        }

        
        
        
        
        /// <summary>
        /// A good read shows the link works, so accumulated timeout and interruption errors are
        /// cleared.
        /// </summary>
        internal void NoticeValidReception()
        {
            ResetHealth();
        }

        
        
        
        
        /// <summary>
        /// Same reset as for reception, triggered by a successful send.
        /// </summary>
        internal void NoticeValidTransmission()
        {
            ResetHealth();
        }

        
        
        
        
        /// <summary>
        /// Clears only protocol states that hold errors, so the trace messages appear only when
        /// something is actually reset.
        /// </summary>
        public void ResetHealth()
        {   // Это решает проблему перезагрузки компьютера с мобильного оборудования
            // Если потоки TCP-трансмиссии/рецепции уже работают, то 
            // соединение немедленно не реагирует на конец зоны GPRS-подключения,
            // так как с точки зрения потоков TCP все еще в порядке.
            // Но фактически при возврате в зону GPRS производится новое подключение.
            // Если бы здесь все протокольные состояния были бы сброшены,
            // не увеличилась бы вероятность получения событий ориентирования
            // в ситуации устойчивого соединения.
            //
            // Except StreamCreationMode, который детектирует работу потока сам по себе,
            // независимо от успешной трансмиссии.
            if (!Health.TimeoutProtocolState.IsClean)
            {
                NCTrace.Verbose(TraceEventIds.ConnectionTimeoutProtocolReset, "Connection resetting the timeout error protocol of {0}", this);
                Health.TimeoutProtocolState.Reset();
            }
            if (!Health.InterruptionProtocolState.IsClean)
            {
                NCTrace.Verbose(TraceEventIds.ConnectionInterruptionProtocolReset, "Connection resetting the interruption error protocol of {0}", this);
                Health.InterruptionProtocolState.Reset();
            }
        }

        /// <summary>
        /// Counts the timeout and notifies the timeout protocol state. While IsRetryAllowed the
        /// result stays Timeout; once retries are exhausted it becomes Interruption, so a link that
        /// keeps timing out moves on to the interruption protocol.
        /// </summary>
        private StreamErrorType GetTimeoutEffect()
        {
            // Подсчитать соединения
            Health.TotalTimeouts++;
            NCTrace.Verbose(TraceEventIds.ConnectionTimeout, "Connection noticed timeout {0} for {1}.", Health.TotalTimeouts, Name);

            // Найти подходящий стратегический элемент
            ErrorHandlingProtocolState phase = Health.TimeoutProtocolState;
            phase.NotifyError();
            if (phase.IsRetryAllowed)
            {   // Попробовать снова
                NCTrace.Verbose(TraceEventIds.ConnectionHealthTimeoutPhase, "Connection timeout phase is {0} with {1}/{2} retries and {3}ms wait interval.", 
                    phase.PhaseNumber, phase.TryCount, phase.CurrentMaxRetries, phase.CurrentWaitInterval);
                return StreamErrorType.Timeout;
            }
            else
            {   // Попытки исчерпаны, нужно интерпретировать неисправность как интерраптного типа
                NCTrace.Info(TraceEventIds.ConnectionTimeoutCausesInterruption, "Connection timeout {0} causes interruption of {1}.", Health.TotalTimeouts, Name);
                return StreamErrorType.Interruption;
            }
        }

        /// <summary>
        /// After a closing announcement an interruption is not counted and becomes Destruction
        /// directly. Otherwise it is counted and the interruption protocol decides: Interruption
        /// while retries remain, Destruction once they are exhausted.
        /// </summary>
        private StreamErrorType GetInterruptionEffect()
        {
            if (Health.IsClosed)
            {   // Было получено закрывающее объявление, однако, произошла
                // ошибка связи. Вероятно механизм закрывающего объявления
                // не сработал, так как удаленная програма больше не управляет
                // соединением. Значит соединение следует уничтожить.
                NCTrace.Verbose(TraceEventIds.ConnectionClosedByClosingAnnouncement, "Connection was interrupted after closing announcement for {0}, which leads to connection destruction.", Name);
                return StreamErrorType.Destruction;
            }
            else
            {
                // Подсчитать соединения
                Health.TotalInterruptions++;
                NCTrace.Verbose(TraceEventIds.ConnectionTimeout, "Connection noticed interruption {0} for {1}.", Health.TotalInterruptions, Name);

                // Найти подходящий стратегий
                ErrorHandlingProtocolState phase = Health.InterruptionProtocolState;
                phase.NotifyError();
                if (phase.IsRetryAllowed)
                {   // Попробовать снова
                    NCTrace.Verbose(TraceEventIds.ConnectionHealthInterruptionPhase, "Connection interruption phase is {0} with {1}/{2} retries and {3}ms wait interval.",
                        phase.PhaseNumber, phase.TryCount, phase.CurrentMaxRetries, phase.CurrentWaitInterval);
                    return StreamErrorType.Interruption;
                }
                else
                {   // Попытки исчерпаны, нужно интерпретировать неисправность как 
                    // разрывного типа - уничтожить.
                    NCTrace.Info(TraceEventIds.ConnectionInterruptionCausesDestruction, "Connection interuption {0} causes destruction of {1}.", Health.TotalInterruptions, Name);
                    return StreamErrorType.Destruction;
                }
            }
        }

        
        
        
        /// <summary>
        /// Delays a stream creation retry by that protocol's current wait interval; the assert
        /// flags a non-positive interval in debug builds.
        /// </summary>
        internal void RunAfterStreamCreationErrorWaitInterval(Action action)
        {
            Debug.Assert(Health.StreamCreationErrorProtocolState.CurrentWaitInterval > 0, "Infinite wait interval for stream creation.");
            RunDelayed(action, Health.StreamCreationErrorProtocolState.CurrentWaitInterval);
        }

        
        
        
        /// <summary>
        /// Used for reception timeout retries, waiting the timeout protocol's current interval.
        /// </summary>
        private void RunAfterTimeoutWaitInterval(Action action)
        {
            Debug.Assert(Health.TimeoutProtocolState.CurrentWaitInterval > 0, "Infinite wait interval after timeout.");
            RunDelayed(action, Health.TimeoutProtocolState.CurrentWaitInterval);
        }

        
        
        
        /// <summary>
        /// Delays an action by the interruption protocol's current wait interval.
        /// </summary>
        internal void RunAfterInterruptionWaitInterval(Action action)
        {
            Debug.Assert(Health.InterruptionProtocolState.CurrentWaitInterval > 0, "Infinite wait interval after interruption.");
            RunDelayed(action, Health.InterruptionProtocolState.CurrentWaitInterval);
        }

        /// <summary>
        /// Runs action once on a thread-pool timer after delay milliseconds.
        /// </summary>
        private static void RunDelayed(Action action, int delay)
        {
            Timer timer = null;
            // The timer is built without a due time and only started by Change afterwards, so the
            // callback cannot fire before the timer variable it disposes has been assigned.
            timer = new Timer(
                delegate(object _)
                {
                    // Disposed before the action runs, so the timer is released even if the action
                    // throws.
                    timer.Dispose();
                    action();
                });
            // Timeout.Infinite as the period makes this a one-shot timer.
            timer.Change(delay, Timeout.Infinite);
        }

        // Вызывается новым потоком
        public void SendMessage(object message, object transmissionHandle)
        {
            // Sends after Dispose are rejected with ObjectDisposedException rather than reported
            // through TransmissionResult.
            if (IsDisposed) throw new ObjectDisposedException("Connection is disposed.");

            byte[] data;
            try
            {
                NCTrace.Verbose(TraceEventIds.ConnectionObjectEncoding, "Connection start encoding object for transmission {0}", transmissionHandle);
                data = Channel.ObjectCodec.Encode(message);
                NCTrace.Verbose(TraceEventIds.ConnectionObjectEncodingSucceeded, "Connection object encoded for transmission {0}", transmissionHandle);
            }
            catch (Exception ex)
            {
                NCTrace.Error(TraceEventIds.ConnectionObjectEncodingFailed, "Connection object encoding for transmission {0} with {1} failed with {2}.", transmissionHandle, Channel.ObjectCodec.GetType().FullName, ex);
                // An encoding failure is reported through TransmissionResult like a send failure,
                // wrapped in a TransmissionException with the same handle, and nothing reaches the
                // transmitter.
                TransmissionFailedCallback(transmissionHandle, "Encoding message object failed.", ex);
                return;
            }

            NCTrace.Verbose(TraceEventIds.ConnectionTransmitterSend, "Connection passing data for transmission {0} to {1}.", transmissionHandle, Name);
            // The transmitter reports the outcome later through one of the two callbacks, each
            // carrying transmissionHandle back so subscribers can match results to sends.
            transmitter.Send(data, transmissionHandle, TransmissionSucceededCallback, TransmissionFailedCallback);
        }

        
        
        
        /// <summary>
        /// Sends the closing announcement at most once; later calls return early. IsClosed is set
        /// before sending, so any error or data arriving meanwhile already leads to destruction,
        /// and both the success and the failure handler end in ProcessDestruction.
        /// </summary>
        public void SendCloseCommand()
        {
            if (IsDisposed) throw new ObjectDisposedException("Connection is disposed.");
            if (Health.IsClosed) return;

            NCTrace.Verbose(TraceEventIds.ConnectionTransmitterSendClosingAnnouncement, "Connection passing closing announcement to {0}", Name);

            Health.IsClosed = true;

            transmitter.SendClosingAnnouncement(
                null,
                ClosingAnnouncementSucceededHandler,
                ClosingAnnouncementFailedHandler);
        }

        
        
        
        
        
        
        
        
        
        
        /// <summary>
        /// Raises TransmissionResult with a null exception, which marks the handle as successfully
        /// sent.
        /// </summary>
        private void TransmissionSucceededCallback(object transmissionHandle)
        {
            if (transmissionResult != null)
            {
                transmissionResult(this, new TransmissionResultEventArgs(this, transmissionHandle, null));
            }
        }

        
        
        
        
        
        
        
        
        
        
        
        
        
        
        /// <summary>
        /// Raises TransmissionResult with the failure wrapped in a TransmissionException built from
        /// message and ex.
        /// </summary>
        private void TransmissionFailedCallback(object transmissionHandle, string message, Exception ex)
        {
            if (transmissionResult != null)
            {
                transmissionResult(this, new TransmissionResultEventArgs(this, transmissionHandle,
                                                                         new TransmissionException(message, ex)));
            }
        }

        
        
        
        
        
        
        
        
        
        /// <summary>
        /// The remote side has been told the link is closing, so the connection is destroyed
        /// through the locked path.
        /// </summary>
        private void ClosingAnnouncementSucceededHandler(object transmissionHandle)
        {
            NCTrace.Verbose(TraceEventIds.ConnectionClosingAnnouncementSucceeded, "Connection closing anouncement for {0} succeeded.", Name);
            ProcessDestruction();
        }

        
        
        
        
        
        
        
        
        
        
        
        
        private void ClosingAnnouncementFailedHandler(object transmissionHandle, string message, Exception ex)
        {
            NCTrace.Info(TraceEventIds.ConnectionClosingAnnouncementFailed, "Connection closing anouncement for {0} failed, connection will be destructed anyway.", Name);
            NCTrace.Verbose(TraceEventIds.ConnectionClosingAnnouncementFailedDetails, "Connection closing announcement for {0} failed with: {1}.\n{2}", Name, message, ex);
            // A failed announcement still destroys the connection, since closing was already
            // requested; when it failed because the connection is being disposed, the channel
            // already knows.
            ProcessDestruction();
        }

        // Вызывается consumer
        private void DataHandler(byte[] data)
        {
            // Раскодирование полученных с потока данных
            object message = null;
            // A decoding exception is logged and leaves message null, so the data is dropped and
            // no event is raised.
            try
            {
                NCTrace.Verbose(TraceEventIds.ConnectionObjectDecoding, "Connection start decoding object from {0}.", Name);
                message = Channel.ObjectCodec.Decode(data);
                NCTrace.Verbose(TraceEventIds.ConnectionObjectDecodingSucceeded, "Connection decoded object from {0}.", Name);
            }
            catch (Exception ex)
            {
                NCTrace.Error(TraceEventIds.ConnectionObjectDecodingFailed, "Connection decoding object from {0} with {1} failed.\n{2}", Name, Channel.ObjectCodec.GetType().FullName, ex);
            }

            // Проверка результата
            bool validReception = message != null;
            // A null object, from a failed decode or a codec returning null, is not passed on;
            // receiving still continues below.
            if (validReception)
            {   // Передача полученного объекта наружу
                if (messageReceived != null)
                {
                    messageReceived(this, new MessageEventArgs(message, this));
                }
            }

            
            // Receiving is re-armed after each delivered block, but only while the connection is
            // undisposed and has a live stream; after Dispose or SetStream(null) the chain stops
            // here.
            if (!IsDisposed && Health.IsStreamAlive)
            {   // Запустить прием данных
                receiver.StartReceiving(stream, DataHandler, ClosingAnnouncementHandler);
            }
        }

        
        
        
        
        /// <summary>
        /// Runs when the remote side announces it is closing. Marking the health closed means later
        /// interruptions or invalid data destroy the connection instead of retrying, and receiving
        /// continues so those are still observed.
        /// </summary>
        private void ClosingAnnouncementHandler()
        {
            Health.IsClosed = true;
            NCTrace.Verbose(TraceEventIds.ConnectionReceivedClosingAnnouncement, "Connection received closing announcement for {0}.", Name);
            
            
            receiver.StartReceiving(stream, DataHandler, ClosingAnnouncementHandler);
        }

        private bool isDisposed;

        
        
        
        public bool IsDisposed
        {
            get { return isDisposed; }
            private set { isDisposed = value; }
        }

        
        
        
        
        
        
        /// <summary>
        /// A second call returns at once. Marks the health destroyed, detaches and disposes the
        /// stream through SetStream, and only then sets IsDisposed and disposes the transmitter.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) return;
            GC.SuppressFinalize(this);
            Health.IsDestroyed = true;

            // Must run before IsDisposed is set, because SetStream throws ObjectDisposedException
            // on a disposed connection.
            SetStream(null, null);
            // From here on ProcessDestruction ignores further notices and DataHandler stops
            // re-arming the receiver.
            IsDisposed = true;
            transmitter.Dispose();
        }

        ~Connection()
        {
            Dispose();
        }
    }
}
