using System;
using System.Collections.Generic;

namespace SoltaNor.Core
{
    /// <summary>
    /// Groups tokens from several in-ports into TokenSets by matching stream and index. The list at
    /// position i in tokens caches the tokens of inPorts[i], so the two lists must stay the same
    /// length and in the same order.
    /// </summary>
    public class TokenSynchronizer
    {
        private readonly List<InPort> inPorts;
        private readonly List<LinkedList<Token>> tokens; // List of linked lists of Tokens
        private readonly Queue<TokenSet> queue = new Queue<TokenSet>();
        private int syncWindow;
        /// <summary>
        /// Set to null when there are no subscribers, so OnRejection can skip creating event args.
        /// </summary>
        private List<EventHandler<TokenRejectionEventArgs>> rejectionHandler;
        
        public event EventHandler<TokenRejectionEventArgs> Rejection
        {
            add
            {
                if (rejectionHandler == null)
                    rejectionHandler = new List<EventHandler<TokenRejectionEventArgs>>();
                
                rejectionHandler.Add(value);
            }
            remove
            {
                if (rejectionHandler == null)
                    return;

                rejectionHandler.Remove(value);
                if (rejectionHandler.Count == 0)
                    rejectionHandler = null;
            }
        }
        
        protected void OnRejection(Token token)
        {
            if (rejectionHandler != null)
            {
                TokenRejectionEventArgs e = new TokenRejectionEventArgs(token);
                foreach (EventHandler<TokenRejectionEventArgs> handler in rejectionHandler)
                    handler(this, e);
            }
        }

        /// <summary>
        /// Creates a new TokenSynchronizer.
        /// </summary>
        /// <param name="inPorts">
        /// an enumeration of inports.
        /// </param>
        /// <param name="indexSyncWindow">
        /// the sync window.
        /// </param>
        public TokenSynchronizer(IEnumerable<InPort> inPorts, int indexSyncWindow)
        {
            this.inPorts = new List<InPort>();
            tokens = new List<LinkedList<Token>>();
            syncWindow = indexSyncWindow;

            foreach (InPort p in inPorts)
            {
                this.inPorts.Add(p);
                tokens.Add(new LinkedList<Token>());
            }
            this.inPorts.TrimExcess();
        }

        public IEnumerable<InPort> SyncedInPorts
        {
            get { return inPorts; }
        }

        public Queue<TokenSet> Queue
        {
            get
            {
                return queue;
            }
        }

        public int IndexSyncWindow
        {
            get
            {
                return syncWindow;
            }
            set
            {
                syncWindow = value;
            }
        }

        /// <summary>
        /// Each new token tries to find a partner token on every other port. If all are found, a
        /// set is queued. Several ports can produce a set in one call.
        /// </summary>
        public void ProcessActivation()
        {
            int inPortCount = inPorts.Count;

            for (int move = 0; move < inPorts.Count; move++)
            {
                // If the token has not changed,
                // then we don't want to add it to the queue.
                if (!inPorts[move].IsCurrentTokenNew)
                    continue;

                Token token1 = inPorts[move].CurrentToken;
                // A token without a stream resets the cache for its port, so tokens from an
                // earlier stream session are never matched with it.
                if (token1.Stream == null)
                {
                    // Stream is reset,
                    // We won't search in a new stream session.
                    tokens[move].Clear();
                }
                // Cache this token for latter synchronizations.
                tokens[move].AddLast(token1);


                // create a new TokenSet for current token
                TokenSet ts = new TokenSet(inPortCount);
                ts.Add(inPorts[move].Name, token1);

                // Check if every other inport has a Token to sync with.
                // That means, is there a token in the LinkedList that is
                // synced with the syncToken?
                bool synced = true;

                for (int checkIndex = 0; checkIndex < inPorts.Count; checkIndex++)
                {
                    if (move != checkIndex)
                    {
                        bool found = false;

                        // An unconnected port with nothing cached is filled with a NotSet token,
                        // so it never stops the sync.
                        if (tokens[checkIndex].Count == 0 && !inPorts[checkIndex].IsConnected)
                        {
                            ts.Add(inPorts[checkIndex].Name, new Token(TokenState.NotSet));
                            found = true;
                        }
                        else
                        {
                            foreach (Token t in tokens[checkIndex])
                            {
                                // A cached token without a stream matches any token. Otherwise the
                                // stream and index must both be equal. The first match in the
                                // cache, which is the oldest, is used.
                                if (t.Stream == null || ((t.Stream == token1.Stream) && (t.Index == token1.Index)))
                                {
                                    ts.Add(inPorts[checkIndex].Name, t);
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            synced = false;
                            break;
                        }

                    }
                }



                if (synced)
                {
                    queue.Enqueue(ts); // Queue the synced tokens

                    // Remove the successful synced tokens from the list
                    for (int checkIndex = 0; checkIndex < inPortCount; checkIndex++)
                    {
                        // This also covers the port of token1, since it was added to ts under its
                        // own name.
                        Token toRemove = ts[inPorts[checkIndex].Name];

                        // A token without stream stays cached, since the stream is reset.
                        if (toRemove.Stream != null)
                            tokens[checkIndex].Remove(toRemove);

                        // Remove Tokens from in-port-buffer that exceeded the SyncWindow.
                        while (tokens[checkIndex].Count > syncWindow)
                        {
                            OnRejection(tokens[checkIndex].First.Value);
                            tokens[checkIndex].RemoveFirst();
                        }
                    }
                }


            } // end for loop
        }

        public bool IsStreamOnInPortsPresent()
        {
            foreach (InPort p in inPorts)
                if (p.CurrentToken.Stream != null)
                    return true;
            return false;
        }
    }
}
