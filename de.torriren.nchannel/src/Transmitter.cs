/*
 * Sends queued byte blocks over a replaceable stream, in order, one at a time, on a dedicated
 * worker thread. Send and SendClosingAnnouncement enqueue a Transmission and wake the worker
 * through an AutoResetEvent. The worker peeks the head of the queue and hands it to BeginWrite,
 * which writes a header synchronously and then any payload asynchronously. The head is dequeued
 * only after it has been fully written, so a failed attempt leaves it in place to be written
 * again. Outcomes are reported to the owning Connection and to the per-item callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace de.torriren.nchannel
{
  internal class Transmitter : IDisposable
  {

    /// <summary>
    /// Holds items waiting to be sent, including the one being written now, which stays at the head
    /// until it succeeds; queueLock guards this queue and currentTransmission together.
    /// </summary>
    private readonly Queue<Transmission> queue = new Queue<Transmission>();
    private readonly object queueLock = new object();
    /// <summary>
    /// Auto-reset, so several Set calls before the worker waits collapse into a single wake-up;
    /// every path that finishes or abandons an item therefore signals again so the next one is
    /// picked up.
    /// </summary>
    private readonly AutoResetEvent workerEvent = new AutoResetEvent(false);

    /// <summary>
    /// SetStream replaces the stream while holding this lock; a null stream makes the worker idle
    /// until a real one is set.
    /// </summary>
    private readonly object streamLock = new object();
    private Stream stream;

    private bool disposed;
    public bool IsDisposed
    {
      get { return disposed; }
      private set { disposed = value; }
    }

    private Connection connection;
    public Connection Connection
    {
      get { return connection; }
      private set { connection = value; }
    }

    public Transmitter(Connection connection)
    {
      this.Connection = connection;

      // The worker loop runs until Dispose sets the flag and signals the event.
      Thread thread = new Thread(QueueWorker);
      thread.Name = "TransmissionWorker [" + connection.Name + "]";
      thread.Start();
    }

    /// <summary>
    /// Disposal fails every queued item through its FailedCallback, passing null as the last
    /// argument. This includes an item whose payload is still being written, because it is not
    /// removed from the queue until it succeeds. Setting the event lets the worker observe the flag
    /// and exit.
    /// </summary>
    public void Dispose()
    {
      if (IsDisposed) return;

      IsDisposed = true;
      GC.SuppressFinalize(this);

      Transmission[] pending;
      lock (queueLock)
      {
        pending = queue.ToArray();
        queue.Clear();
        workerEvent.Set();
      }
      // The callbacks run outside queueLock, after the queue has already been emptied.
      foreach (var t in pending)
        t.FailedCallback(t.Handle, "Transmitter disposed.", null);
    }

    ~Transmitter()
    {
      Dispose();
    }

    /// <summary>
    /// Setting a non-null stream wakes the worker so the item left at the head after a failure is
    /// written again. Setting null sends no signal.
    /// </summary>
    public void SetStream(Stream newStream)
    {
      if (IsDisposed) throw new ObjectDisposedException("Transmitter is disposed.");
      lock (streamLock)
      {
        stream = newStream;
        if (stream != null)
        {
          workerEvent.Set();
        }
      }
    }

    /// <summary>
    /// Used after an IOException: those paths clear the current item but do not signal the worker,
    /// so nothing is sent again until Retry or SetStream is called.
    /// </summary>
    public void Retry()
    {
      workerEvent.Set();
    }

    /// <summary>
    /// The data array is kept by reference; its length becomes the header's payload size. An empty
    /// array completes after the header alone.
    /// </summary>
    public void Send(byte[] data, object transmissionHandle, TransmissionSucceededCallback succeededCallback, TransmissionFailedCallback failedCallback)
    {
      if (IsDisposed) throw new ObjectDisposedException("Transmitter is disposed.");
      lock (queueLock)
      {
        queue.Enqueue(new Transmission(transmissionHandle, data, succeededCallback, failedCallback));
      }
      workerEvent.Set();
    }

    /// <summary>
    /// A closing announcement has no payload, so its header reports size 0 and it finishes as soon
    /// as the header is written.
    /// </summary>
    public void SendClosingAnnouncement(object transmissionHandle, TransmissionSucceededCallback succeededCallback, TransmissionFailedCallback failedCallback)
    {
      if (IsDisposed) throw new ObjectDisposedException("Transmitter is disposed.");
      lock (queueLock)
      {
        queue.Enqueue(new Transmission(BlockType.ClosingAnnouncement, transmissionHandle, succeededCallback, failedCallback));
      }
      workerEvent.Set();
    }

    private void QueueWorker()
    {
      do
      {
        // If the stream is null or an item is already in flight, this wake-up does nothing and the
        // loop waits for the next signal.
        workerEvent.WaitOne();
        if (IsDisposed) return;
        if (stream == null) continue;
        lock (queueLock)
        {
          if (currentTransmission != null) continue;
          // The item is only peeked here; BeginWrite or WriteCallback dequeues it on success.
          if (queue.Count > 0)
            currentTransmission = queue.Peek();
        }
        if (currentTransmission != null)
          BeginWrite();
      } while (!IsDisposed);
    }

    /// <summary>
    /// The item currently being written, or null; while it is set, the worker starts nothing else.
    /// </summary>
    private Transmission currentTransmission = null;

    private void BeginWrite()
    {
      var t = currentTransmission;
      // The stream is stored on the item so that EndWrite in WriteCallback uses the same stream
      // the write began on, even if SetStream replaces it meanwhile.
      t.TransmittingStream = stream;
      BlockHeader h = t.CreateHeader();
      // The stream was cleared before the write started: the item is released but stays queued,
      // and the worker is woken to try again.
      if (t.TransmittingStream == null)
      {
        lock (queueLock)
        {
          currentTransmission = null;
        }
        workerEvent.Set();
      }
      else
      {
        try
        {
          NCTrace.Verbose(TraceEventIds.TransmitterWriteHeader, "Transmitter writing header to {0}.", Connection.Name);
          Debug.Assert(stream != null, "The stream was expected to be not null.");
          t.TransmittingStream.Write(h.Buffer, 0, h.Buffer.Length);
          NCTrace.Verbose(TraceEventIds.TransmitterWriteHeaderSucceeded, "Transmitter writing header to {0} succeeded.", Connection.Name);
        }
        catch (ArgumentNullException ex)
        {
          Debug.Fail("Buffer parameter null while Transmitter is writing header to stream.", ex.ToString());
        }
        catch (ArgumentOutOfRangeException ex)
        {
          Debug.Fail("Offset in buffer is invalid while Transmitter is writing header to stream.", ex.ToString());
        }
        catch (ObjectDisposedException)
        {
          // A disposed stream counts as a lost stream rather than a transmission failure: the item
          // stays queued and the worker is signalled, but it idles until SetStream supplies a new
          // stream.
          NCTrace.Verbose(TraceEventIds.TransmitterStreamDisposedWhileTransmission, "Transmitter tried writing header on disposed stream for {0}.", Connection);
          t.TransmittingStream = null;
          lock (queueLock)
          {
            currentTransmission = null;
          }
          workerEvent.Set();
          return;
        }
        catch (IOException ex)
        {
          NCTrace.Info(TraceEventIds.TransmitterWriteHeaderFailed, "Transmitter writing header to {0} failed.", Connection);
          NCTrace.Verbose(TraceEventIds.TransmitterWriteHeaderFailedDetails, "Transmitter writing header to {0} failed with IOException.\n{1}", Connection, ex);
          // Here the item stays queued and the Connection is told of the failure; no signal is
          // sent, so sending resumes only through Retry or SetStream.
          t.TransmittingStream = null;
          lock (queueLock)
          {
            currentTransmission = null;
          }
          Connection.NoticeFailedTransmission(ex);
          return;
        }
        // Payload is the data length or 0 (see CreateHeader). For a closing announcement, Payload
        // 0 means the header alone completes the item; for a 10-byte array, Payload 10 leads to
        // the asynchronous write below.
        if (h.Payload <= 0)
        {
          t.TransmittingStream = null;
          lock (queueLock)
          {
            currentTransmission = null;
            // The success steps run in this order: dequeue and wake the worker first, then skip
            // reporting if disposed meanwhile, then notify the Connection and invoke the item's
            // callback.
            if (queue.Count > 0) queue.Dequeue();
          }
          workerEvent.Set();
          if (IsDisposed) return;
          Connection.NoticeValidTransmission();
          t.SucceededCallback(t.Handle);
        }
        else
        {
          try
          {
            NCTrace.Verbose(TraceEventIds.TransmitterBeginWrite, "Transmitter starts writing payload to {0}.", Connection);
            var payload = t.Payload;
            // Completion continues in WriteCallback with the item as async state;
            // currentTransmission stays set until then, which blocks the worker from starting
            // another write.
            t.TransmittingStream.BeginWrite(payload, 0, payload.Length, WriteCallback, t);
            NCTrace.Verbose(TraceEventIds.TransmitterBeginWriteSucceeded, "Transmitter writing payload to {0}.", Connection);
          }
          catch (ObjectDisposedException)
          {
            NCTrace.Verbose(TraceEventIds.TransmitterStreamDisposedWhileTransmission, "Transmitter tried start writing payload to disposed stream for {0}.", Connection);
            t.TransmittingStream = null;
            lock (queueLock)
            {
              currentTransmission = null;
            }
            workerEvent.Set();
          }
          catch (NotSupportedException ex)
          {
            Debug.Fail("The stream does not support write operations:\n" + ex);
          }
          catch (IOException ex)
          {
            NCTrace.Info(TraceEventIds.TransmitterBeginWriteFailed, "Transmitter begin writing payload to {0} failed.", Connection, ex);
            NCTrace.Verbose(TraceEventIds.TransmitterBeginWriteFailedDetails, "Transmitter begin writing payload to {0} failed with IOException.\n{1}", Connection, ex);
            t.TransmittingStream = null;
            lock (queueLock)
            {
              currentTransmission = null;
            }
            Connection.NoticeFailedTransmission(ex);
          }
        }
      }
    }

    /// <summary>
    /// Runs when the asynchronous payload write completes. It ends the write on the stream recorded
    /// in the item and, on the error paths, applies the same rules as the header write. On success
    /// it reports to the Connection and the item's callback, then dequeues the item and wakes the
    /// worker.
    /// </summary>
    private void WriteCallback(IAsyncResult result)
    {
      Debug.Assert(result.AsyncState is Transmission, "Transmission object was not passed with asynchronous writing of payload.");
      var t = (Transmission)result.AsyncState;
      try
      {
        NCTrace.Verbose(TraceEventIds.TransmitterWriteCallback, "Transmitter finishing write playload to {0}.", Connection.Name);
        t.TransmittingStream.EndWrite(result);
        NCTrace.Verbose(TraceEventIds.TransmitterWriteSucceeded, "Transmitter finished writing playload to {0}.", Connection.Name);
      }
      catch (ObjectDisposedException)
      {
        NCTrace.Verbose(TraceEventIds.TransmitterStreamDisposedWhileTransmission, "Transmitter tried finish writing payload to disposed stream for {0}.", Connection);
        t.TransmittingStream = null;
        lock (queueLock)
        {
          currentTransmission = null;
        }
        workerEvent.Set();
        return;
      }
      catch (ArgumentException ex)
      {
        Debug.Fail("Invalid IAsyncResult object while calling EndWrite on Stream:\n" + ex);
      }
      catch (IOException ex)
      {
        NCTrace.Info(TraceEventIds.TransmitterWriteFailed, "Transmitter writing to {0} failed.", Connection.Name);
        NCTrace.Verbose(TraceEventIds.TransmitterWriteFailedDetails, "Transmitter writing to {0} failed with IOException.\n{1}", Connection.Name, ex);
        t.TransmittingStream = null;
        lock (queueLock)
        {
          currentTransmission = null;
        }
        Connection.NoticeFailedTransmission(ex);
        return;
      }
      // After Dispose, success is no longer reported; Dispose has already invoked the failure
      // callback for this item.
      if (IsDisposed) return;
      Connection.NoticeValidTransmission();
      // The callback is invoked before the item is cleared and dequeued, so the worker cannot
      // start the next item while the callback is running.
      currentTransmission.SucceededCallback(currentTransmission.Handle);
      t.TransmittingStream = null;
      lock (queueLock)
      {
        currentTransmission = null;
        if (queue.Count > 0) queue.Dequeue();
      }
      workerEvent.Set();
    }

    /// <summary>
    /// One queued block: a Data block carrying a payload, or a payload-less control block such as a
    /// closing announcement.
    /// </summary>
    private class Transmission
    {

      private BlockType type;
      public BlockType Type
      {
        get { return type; }
        private set { type = value; }
      }

      private object handle;
      public object Handle
      {
        get { return handle; }
        private set { handle = value; }
      }

      private byte[] payload;
      public byte[] Payload
      {
        get { return payload; }
        private set { payload = value; }
      }

      private Stream transmittingStream;
      public Stream TransmittingStream
      {
        get { return transmittingStream; }
        // Set and cleared by Transmitter; null means no write is in progress for this item.
        set { transmittingStream = value; }
      }

      private TransmissionSucceededCallback succeededCallback;
      public TransmissionSucceededCallback SucceededCallback
      {
        get { return succeededCallback; }
        private set { succeededCallback = value; }
      }

      private TransmissionFailedCallback failedCallback;
      public TransmissionFailedCallback FailedCallback
      {
        get { return failedCallback; }
        private set { failedCallback = value; }
      }

      /// <summary>
      /// Creates a Data block. A null payload gives a header size of 0, the same as an empty array.
      /// </summary>
      public Transmission(object handle, byte[] payload, TransmissionSucceededCallback succeededCallback, TransmissionFailedCallback failedCallback)
      {
        this.Handle = handle;
        this.Payload = payload;
        this.SucceededCallback = succeededCallback;
        this.FailedCallback = failedCallback;
        this.Type = BlockType.Data;
      }

      /// <summary>
      /// For non-Data block types only; Payload stays null, so the header reports 0.
      /// </summary>
      public Transmission(BlockType type, object handle, TransmissionSucceededCallback succeededCallback, TransmissionFailedCallback failedCallback)
      {
        Debug.Assert(type != BlockType.Data);
        this.Type = type;
        this.Handle = handle;
        this.SucceededCallback = succeededCallback;
        this.FailedCallback = failedCallback;
      }

      /// <summary>
      /// Builds the header sent ahead of the payload; its Payload field is the byte count that
      /// follows it.
      /// </summary>
      public BlockHeader CreateHeader()
      {
        return new BlockHeader() { Type = Type, Payload = (Payload == null ? 0 : Payload.Length) };
      }
    }

  }

}
