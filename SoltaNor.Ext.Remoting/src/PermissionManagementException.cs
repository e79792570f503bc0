using System;

namespace SoltaNor.Ext.Remoting
{
    /// <summary>
    /// The exception class for access rights management
    /// </summary>
    public class PermissionManagementException : ApplicationException
    {
        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public int ErrorCode { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionManagementException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="errorCode">The error code exceptional condition.</param>
        public PermissionManagementException(string message, int errorCode)
            : base(message)
        {
            // The code can only be set here because the setter is private, so it stays fixed for
            // the life of the exception.
            ErrorCode = errorCode;
        }
    }
}
