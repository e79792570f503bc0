using System;
using System.Collections.Generic;

namespace SoltaNor.Core
{
    /// <summary>
    /// The tokens a node works on, by in port name.
    /// </summary>
    public class TokenSet
    {
        private readonly Dictionary<string, Token> tokens;
        private readonly HashSet<string> excluded = new HashSet<string>();
        private bool hasNewToken;

        /// <summary>
        /// Takes the current tokens of all in ports of the node; the tokens of ports that are not
        /// mandatory are left out of the min/max state and of the stream and index of the set.
        /// </summary>
        public TokenSet(Node node)
        {
            tokens = new Dictionary<string, Token>();
            foreach (InPort p in node.InPorts)
            {
                tokens[p.Name] = p.CurrentToken;
                if (!p.IsMandatory)
                    excluded.Add(p.Name);
                if (p.IsCurrentTokenNew)
                    hasNewToken = true;
            }
        }

        /// <summary>
        /// An empty set for the given number of tokens, filled by <see cref="Add"/>.
        /// </summary>
        public TokenSet(int capacity)
        {
            tokens = new Dictionary<string, Token>(capacity);
        }

        /// <summary>
        /// Adds a token; with <paramref name="forceTokenSkip"/> it is left out of the
        /// min/max state and of the stream and index of the set.
        /// </summary>
        public void Add(string port, Token token, bool forceTokenSkip = false)
        {
            tokens[port] = token;
            hasNewToken = true;
            if (forceTokenSkip)
                excluded.Add(port);
        }

        public bool ContainsKey(string port)
        {
            return tokens.ContainsKey(port);
        }

        public Token this[string port]
        {
            get { return tokens[port]; }
        }

        public Token this[InPort port]
        {
            get { return tokens[port.Name]; }
        }

        public int Count
        {
            get { return tokens.Count; }
        }

        /// <summary>
        /// True when a token of the set arrived since the last run.
        /// </summary>
        public bool HasNewToken
        {
            get { return hasNewToken; }
        }

        /// <summary>
        /// Leaves the tokens of the given ports out of the min/max state and of the stream and
        /// index of the set.
        /// </summary>
        public void ExcludeFromMinMaxCalculation(params string[] ports)
        {
            foreach (string p in ports)
                excluded.Add(p);
        }

        private IEnumerable<Token> Counted
        {
            get
            {
                foreach (var kv in tokens)
                    if (!excluded.Contains(kv.Key))
                        yield return kv.Value;
            }
        }

        /// <summary>
        /// The lowest state of the counted tokens; Valid for an empty set.
        /// </summary>
        public TokenState MinTokenState
        {
            get
            {
                TokenState min = TokenState.Valid;
                foreach (Token t in Counted)
                    min = Token.Min(min, t.State);
                return min;
            }
        }

        /// <summary>
        /// The highest state of the counted tokens; NotSet for an empty set.
        /// </summary>
        public TokenState MaxTokenState
        {
            get
            {
                TokenState max = TokenState.NotSet;
                foreach (Token t in Counted)
                    if (t.State > max) max = t.State;
                return max;
            }
        }

        /// <summary>
        /// The stream of the first counted token that belongs to a stream, or null.
        /// </summary>
        public Stream StreamOfSet
        {
            get
            {
                foreach (Token t in Counted)
                    if (t.Stream != null) return t.Stream;
                return null;
            }
        }

        /// <summary>
        /// The index of the first counted token that belongs to a stream, or 0.
        /// </summary>
        public long IndexOfSet
        {
            get
            {
                foreach (Token t in Counted)
                    if (t.Stream != null) return t.Index;
                return 0;
            }
        }
    }
}
