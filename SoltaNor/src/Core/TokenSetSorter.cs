using System;
using System.Collections.Generic;

namespace SoltaNor.Core
{
    /// <summary>
    /// Puts token sets of a stream back into the order of their index. A set is held until the
    /// set with the next index has come or the window of <see cref="MaxLength"/> sets is full;
    /// a set whose index has already been passed is rejected.
    /// </summary>
    public class TokenSetSorter
    {
        private readonly List<TokenSet> sets = new List<TokenSet>();
        private Stream lastStream;
        private long lastIndex = -1;

        public event EventHandler<TokenSetRejectionEventArgs> Rejection;

        public TokenSetSorter(int maxLength)
        {
            MaxLength = maxLength;
        }

        public int MaxLength { get; set; }

        public void Insert(TokenSet ts)
        {
            if (ts.StreamOfSet != null && ts.StreamOfSet == lastStream && ts.IndexOfSet <= lastIndex)
            {
                Rejection?.Invoke(this, new TokenSetRejectionEventArgs(ts));
                return;
            }
            int i = sets.Count;
            while (i > 0 && sets[i - 1].IndexOfSet > ts.IndexOfSet)
                i--;
            sets.Insert(i, ts);
        }

        public bool HasNext()
        {
            if (sets.Count == 0)
                return false;
            TokenSet first = sets[0];
            // A stream's indices start at 0 (see Stream.NotifyNextSample).
            long expected = first.StreamOfSet == lastStream ? lastIndex + 1 : 0;
            return first.StreamOfSet == null || first.IndexOfSet == expected || sets.Count >= MaxLength;
        }

        public TokenSet RemoveNext()
        {
            TokenSet first = sets[0];
            sets.RemoveAt(0);
            lastStream = first.StreamOfSet;
            lastIndex = first.IndexOfSet;
            return first;
        }
    }

    public class TokenSetRejectionEventArgs : EventArgs
    {
        public readonly TokenSet tokenSet;

        public TokenSetRejectionEventArgs(TokenSet tokenSet)
        {
            this.tokenSet = tokenSet;
        }
    }
}
