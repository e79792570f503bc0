using System;

namespace SoltaNor.Core
{
    /// <summary>
    /// A value travelling from an out port to the connected in ports, with its state and,
    /// for stream data, the stream and the index of the sample in it.
    /// </summary>
    [Serializable]
    public class Token
    {
        public Token() : this(null, TokenState.Valid, null, 0) { }

        public Token(TokenState state) : this(null, state, null, 0) { }

        public Token(object value) : this(value, TokenState.Valid, null, 0) { }

        public Token(object value, TokenState state) : this(value, state, null, 0) { }

        public Token(object value, Stream stream, long index) : this(value, TokenState.Valid, stream, index) { }

        public Token(TokenState state, Stream stream, long index) : this(null, state, stream, index) { }

        public Token(object value, TokenState state, Stream stream, long index)
        {
            Value = value;
            State = state;
            Stream = stream;
            Index = index;
        }

        public object Value { get; set; }

        public TokenState State { get; }

        /// <summary>
        /// The stream the token belongs to; null for a token outside any stream.
        /// </summary>
        [field: NonSerialized]
        public Stream Stream { get; }

        public long Index { get; }

        /// <summary>
        /// Gets the value cast to <typeparamref name="T"/>.
        /// </summary>
        public T GetValue<T>()
        {
            return (T)Value;
        }

        /// <summary>
        /// Gets the value cast to <typeparamref name="T"/>, or <paramref name="def"/> when the
        /// token is not set or holds null, as <see cref="InPort.GetCurrentValue{T}(T)"/> does.
        /// </summary>
        public T GetValue<T>(T def)
        {
            if (State == TokenState.NotSet || Value == null)
                return def;
            return (T)Value;
        }

        /// <summary>
        /// The lower of two states (NotSet &lt; Invalid &lt; Valid).
        /// </summary>
        public static TokenState Min(TokenState a, TokenState b)
        {
            return a < b ? a : b;
        }

        public static TokenState MinOfAll(params TokenState[] states)
        {
            TokenState min = TokenState.Valid;
            foreach (TokenState s in states)
                min = Min(min, s);
            return min;
        }

        public override string ToString()
        {
            return "Token[" + State + ", " + (Value ?? "null") + (Stream != null ? ", " + Stream + "#" + Index : "") + "]";
        }
    }
}
