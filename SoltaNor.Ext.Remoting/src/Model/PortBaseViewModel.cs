using System;
using System.Linq;
using SoltaNor.Remoting;
using SoltaNor.Core;

namespace SoltaNor.Ext.Remoting.Model
{
    /// <summary>
    /// The view model for ports.
    /// </summary>
    public abstract class PortBaseViewModel : ViewModelBase, IRemotePort
    {
        /// <summary>
        /// Set once by the concrete in-port or out-port view model through this constructor.
        /// </summary>
        internal IPort InternalPort { get; private set; }

        /// <summary>
        /// Initializes a new instance of the PortBaseViewModel class.
        /// </summary>
        /// <param name="currentUser">The current user, represented as a administrative or a normal user.</param>
        /// <param name="port">The underlying port object that is to be represented.</param>
        protected PortBaseViewModel(ICurrentUser currentUser, IPort port): base(currentUser)
        {
            InternalPort = port;
        }

        /// <summary>
        /// Gets the port identifier as a System.Int32.
        /// </summary>
        /// <value>
        /// The port identifier as a System.Int32.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the port is already disposed.
        /// </exception>
        public int Id { get { return InternalPort.Id; } }

        /// <summary>
        /// Gets the port name defined by the user as a System.String.
        /// </summary>
        /// <value>
        /// The port name defined by the user as a <see cref="System.String" />.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the port is already disposed.
        /// </exception>
        public string Name { get { return InternalPort.Name; } }

        /// <summary>
        /// Gets the port description defined by the user as a System.String.
        /// </summary>
        /// <value>
        /// The port description defined by the user as a <see cref="System.String" />.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the port is already disposed.
        /// </exception>
        public string Description { get { return InternalPort.Description; } }

        /// <summary>
        /// Get a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisposed { get { return InternalPort.IsDisposed; } }

        /// <summary>
        /// Gets a value indicating if this port is part of a super-port.
        /// </summary>
        public bool IsSuperPort { get { return InternalPort.IsSuperPort; } }

        /// <summary>
        /// Gets a value indicating which super-port this port belongs to.
        /// </summary>
        public string SuperName { get { return InternalPort.SuperName; } }

        /// <summary>
        /// Gets a snapshot of what this port contains / offers.
        /// </summary>
        public RemoteToken ReadCopy
        {
            get
            {
                // Disposal is checked before the token is read so that the exception carries the
                // port's address.
                if (IsDisposed)
                    throw new ObjectDisposedException(InternalPort.GetAddress());
                Token original = InternalPort.ReadCopy;
                // Only the stream's name crosses the remoting boundary, never the stream object. A
                // token without a stream gives a null name, and the state is translated while the
                // index passes unchanged.
                return new RemoteToken(Translations.TranslateTokenState(original.State), (original.Stream != null) ? original.Stream.Name : null, original.Index);
            }
        }

        /// <summary>
        /// Gets the number of connections the port has.
        /// </summary>
        /// <value>
        /// The number of connections a port has as a <see cref="System.Int32" />.
        /// </value>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown if the port is already disposed.
        /// </exception>
        public int ConnectionCount
        {
            get
            {
                // Unlike Id, Name and Description, the count is guarded against disposal here
                // rather than left to the port.
                if (IsDisposed)
                    throw new ObjectDisposedException(InternalPort.GetAddress());

                return this.InternalPort.ConnectionCount;
            }
        }
    }
}
