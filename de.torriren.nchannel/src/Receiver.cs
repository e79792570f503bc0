/*
 * Receives one block per StartReceiving by chaining asynchronous reads. BeginRead asks for the
 * bytes still missing from the reception's buffer. ReadCallback then reads again, swaps the header
 * buffer for a payload buffer, or finishes the block. A generation counter guarded by
 * receptionLock marks the current reception: each StartReceiving with a stream and each
 * StopReceiving advance it, so callbacks of older receptions drop what they read. Read failures,
 * end of stream and invalid headers go to the Connection's Notice methods, while a disposed stream
 * ends the reception without any notice.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;

namespace de.torriren.nchannel
{
  /// <summary>
  /// Reads one block at a time from the connection's stream: the 8-byte block header written by
  /// the Transmitter, then the payload of a data block. Each StartReceiving call reads one block
  /// and hands it to the given handlers; the Connection starts the next reception itself. Errors
  /// are reported to the Connection. After StopReceiving, callbacks of the old reception are
  /// ignored.
  /// </summary>
  internal class Receiver
  {
    private readonly object receptionLock = new object();
    /// <summary>
    /// A Reception stays current only while this still equals the value it captured at start, so at
    /// most one reception acts on the bytes it reads.
    /// </summary>
    private int generation;

    private Connection connection;
    public Connection Connection
    {
      get { return connection; }
      private set { connection = value; }
    }

    public Receiver(Connection connection)
    {
      Connection = connection;
    }

    public void StartReceiving(Stream stream, DataHandler dataHandler, ClosingAnnouncementHandler closingHandler)
    {
      // A null stream returns before the generation changes, so a reception already running stays
      // current.
      if (stream == null) return;
      Reception r;
      lock (receptionLock)
      {
        generation++;
        r = new Reception(generation, stream, dataHandler, closingHandler);
      }
      NCTrace.Verbose(TraceEventIds.ReceiverStartReceiving, "Receiver starts receiving from {0}.", Connection.Name);
      BeginRead(r);
    }

    public void StopReceiving()
    {
      lock (receptionLock)
      {
        // The stream is not closed, so a pending read of the old reception still completes; its
        // callback then finds a newer generation and drops the bytes or the failure.
        generation++;
      }
      NCTrace.Verbose(TraceEventIds.ReceiverStopReceiving, "Receiver stops receiving from {0}.", Connection.Name);
    }

    private bool IsCurrent(Reception r)
    {
      lock (receptionLock)
      {
        return r.Generation == generation;
      }
    }

    private void BeginRead(Reception r)
    {
      // Header stays null until a data header has been parsed, so it tells which part of the block
      // is being read.
      bool header = r.Header == null;
      try
      {
        NCTrace.Verbose(header ? TraceEventIds.ReceiverBeginReadHeader : TraceEventIds.ReceiverBeginReadPayload, "Receiver begins reading from {0}.", Connection.Name);
        // Asks only for the bytes still missing from the current buffer; a read may deliver fewer,
        // and ReadCallback then calls BeginRead again.
        r.Stream.BeginRead(r.Buffer, r.Offset, r.Buffer.Length - r.Offset, ReadCallback, r);
        NCTrace.Verbose(header ? TraceEventIds.ReceiverBeginReadHeaderSucceeded : TraceEventIds.ReceiverBeginReadPayloadSucceeded, "Receiver began reading from {0}.", Connection.Name);
      }
      catch (ObjectDisposedException)
      {
        NCTrace.Verbose(TraceEventIds.ReceiverStreamDisposedDuringReception, "Receiver tried reading from disposed stream of {0}.", Connection.Name);
      }
      catch (IOException ex)
      {
        NCTrace.Info(header ? TraceEventIds.ReceiverBeginReadHeaderFailed : TraceEventIds.ReceiverBeginReadPayloadFailed, "Receiver begin reading from {0} failed.", Connection.Name);
        NCTrace.Verbose(header ? TraceEventIds.ReceiverBeginReadHeaderFailedDetails : TraceEventIds.ReceiverBeginReadPayloadFailedDetails, "Receiver begin reading from {0} failed with IOException.\n{1}", Connection.Name, ex);
        if (IsCurrent(r)) Connection.NoticeFailedReception(ex);
      }
    }

    private void ReadCallback(IAsyncResult result)
    {
      Debug.Assert(result.AsyncState is Reception, "Reception object was not passed with asynchronous reading.");
      var r = (Reception)result.AsyncState;
      bool header = r.Header == null;
      int count;
      try
      {
        NCTrace.Verbose(header ? TraceEventIds.ReceiverReadHeaderCallback : TraceEventIds.ReceiverReadPayloadCallback, "Receiver finishing read from {0}.", Connection.Name);
        // EndRead runs before the generation check, so a stale reception's read is still
        // completed; its IOException is traced but not reported.
        count = r.Stream.EndRead(result);
      }
      catch (ObjectDisposedException)
      {
        NCTrace.Verbose(TraceEventIds.ReceiverStreamDisposedDuringReception, "Receiver stream of {0} disposed during reception.", Connection.Name);
        return;
      }
      catch (IOException ex)
      {
        NCTrace.Info(header ? TraceEventIds.ReceiverReadHeaderFailed : TraceEventIds.ReceiverReadPayloadFailed, "Receiver reading from {0} failed.", Connection.Name);
        NCTrace.Verbose(header ? TraceEventIds.ReceiverReadHeaderFailedDetails : TraceEventIds.ReceiverReadPayloadFailedDetails, "Receiver reading from {0} failed with IOException.\n{1}", Connection.Name, ex);
        if (IsCurrent(r)) Connection.NoticeFailedReception(ex);
        return;
      }
      if (!IsCurrent(r)) return;

      if (count == 0)
      {   // End of stream: the remote side closed the connection.
        NCTrace.Info(header ? TraceEventIds.ReceiverReadHeaderFailed : TraceEventIds.ReceiverReadPayloadFailed, "Receiver reached end of stream of {0}.", Connection.Name);
        Connection.NoticeFailedReception(new IOException("The stream was closed by the remote side.",
                                                         new SocketException((int)SocketError.ConnectionReset)));
        return;
      }

      // Example: if the first read delivers 5 bytes of an 8-byte header, Offset becomes 5 and the
      // next read asks for the remaining 3.
      r.Offset += count;
      if (r.Offset < r.Buffer.Length)
      {
        NCTrace.Verbose(header ? TraceEventIds.ReceiverHeaderIncomplete : TraceEventIds.ReceiverPayloadReadAlong, "Receiver read {0} of {1} bytes from {2}.", r.Offset, r.Buffer.Length, Connection.Name);
        BeginRead(r);
        return;
      }

      if (header)
      {
        NCTrace.Verbose(TraceEventIds.ReceiverReadHeaderSucceeded, "Receiver read header from {0}.", Connection.Name);
        var h = new BlockHeader();
        h.Read(r.Buffer, 0);
        // A data header with a negative payload length falls to the final else branch as invalid,
        // as does any type other than Data and ClosingAnnouncement.
        if (h.Type == BlockType.Data && h.Payload >= 0)
        {
          r.Header = h;
          r.Buffer = new byte[h.Payload];
          r.Offset = 0;
          // With a payload of 0 no read is started; control falls through to the completion below
          // and the data handler gets an empty array.
          if (h.Payload > 0)
          {
            BeginRead(r);
            return;
          }
        }
        else if (h.Type == BlockType.ClosingAnnouncement)
        {
          // A closing announcement ends this reception without NoticeValidReception or the data
          // handler.
          r.ClosingHandler();
          return;
        }
        else
        {
          NCTrace.Info(TraceEventIds.ReceiverHeaderInvalid, "Receiver read invalid header (type {0}, payload {1}) from {2}.", h.Type, h.Payload, Connection.Name);
          Connection.NoticeInvalidReception();
          return;
        }
      }

      NCTrace.Verbose(TraceEventIds.ReceiverPayloadComplete, "Receiver read payload of {0} bytes from {1}.", r.Buffer.Length, Connection.Name);
      // The Connection learns of the valid block before the data handler runs; after that nothing
      // is read until StartReceiving is called again.
      Connection.NoticeValidReception();
      r.DataHandler(r.Buffer);
    }

    /// <summary>
    /// State of one block reception: the header buffer first, then the payload buffer.
    /// </summary>
    private class Reception
    {
      public readonly int Generation;
      public readonly Stream Stream;
      public readonly DataHandler DataHandler;
      public readonly ClosingAnnouncementHandler ClosingHandler;
      public BlockHeader Header;
      /// <summary>
      /// Starts as a header-sized buffer and is replaced by a payload buffer of the announced
      /// length; Offset counts the bytes filled so far in whichever buffer is current.
      /// </summary>
      public byte[] Buffer = new byte[BlockHeader.HeaderSize];
      public int Offset;

      public Reception(int generation, Stream stream, DataHandler dataHandler, ClosingAnnouncementHandler closingHandler)
      {
        Generation = generation;
        Stream = stream;
        DataHandler = dataHandler;
        ClosingHandler = closingHandler;
      }
    }
  }
}
