/*
 * Carries one rejected Token in a public field, set once by the constructor.
 */
using System;

namespace SoltaNor.Core
{
    public class TokenRejectionEventArgs : EventArgs
    {
        public readonly Token token;

        public TokenRejectionEventArgs(Token token)
        {
            this.token = token;
        }
    }
}
