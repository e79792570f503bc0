/*
 * Base for a visual node that runs an NChannel TCP server on a configured interface and port. Work
 * reads the interface, port and online inputs, and starts or stops the server channel when online
 * changes. Each established connection is entered in connState, sent the subclass's ServerId and
 * classified by health; PaintCustomArea draws the listen address and the count for each class. A
 * stopped channel that still has connections is parked in waitingForDisposal and told to close
 * them. It is disposed once its last connection is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Net;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.NChannel.Properties;
using de.torriren.nchannel;
using ConnectionEventArgs = de.torriren.nchannel.ConnectionEventArgs;

namespace SoltaNor.Lib.NChannel {

	public abstract class ServerNodeBase : VisualNode {

		private readonly InPort onlineIP;
		private readonly InPort interfaceIP;
		private readonly InPort portIP;

		protected bool Online { get; private set; }
		protected string LocalInterface { get; private set; }
		protected int LocalPort { get; private set; }
		protected abstract ServerIdentification ServerId { get; }
		protected ServerChannel Channel { get; private set; }
		/// <summary>
		/// Set when the channel fails to start; the address is painted red until StopChannel clears
		/// it.
		/// </summary>
		protected bool ListeningFailed { get; private set; }


		/// <summary>
		/// Maps each live connection to health class 0, 1 or 2; an entry is added when a connection
		/// is established and removed when it is destroyed.
		/// </summary>
		private readonly Dictionary<IConnection, int> connState = new Dictionary<IConnection, int>();

		private readonly List<ServerChannel> waitingForDisposal = new List<ServerChannel>();

		protected ServerNodeBase() : base(true, false) {
			// Ports
			onlineIP = new InPort(this, "online", typeof (bool));
			interfaceIP = new InPort(this, "interface", typeof (string));
			portIP = new InPort(this, "port", typeof (int));

			// Extensions
			AttachExtension(new InPortPersistenceExt());
		}

		public override void OnInitPortDefaults() {
			base.OnInitPortDefaults();
			// Defaults are the loopback interface, port 9000 and offline.
			interfaceIP.UpdateToken(new Token("127.0.0.1"));
			portIP.UpdateToken(new Token(9000));
			onlineIP.UpdateToken(new Token(false));
		}

		protected override void InitVisualization(NodeVisualization nVis) {
			nVis.ClientHeight = 30;
			nVis.ClientWidth = 110;
			base.InitVisualization(nVis);
		}

		protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
			g.SmoothingMode = SmoothingMode.HighQuality;
			var ca = NodeVisualization.ClientRectangle;
			var drawFont = pp.GetFont(ThemeFont.CustomArea);
			var drawBrush = pp.GetBrush(ThemeColor.CustomAreaForeground);
			ca.Inflate(-2, -2);
			g.DrawString(
				Online ? LocalInterface.Trim() + ":" + LocalPort : "offline",
				drawFont,
				(ListeningFailed ? Brushes.Red : pp.GetBrush(ThemeColor.CustomAreaForeground)),
				ca,
				new StringFormat {
					Alignment = StringAlignment.Center,
					LineAlignment = StringAlignment.Near
				});

			float x = ca.Left;
			float y = ca.Bottom - 12;
			// Counts connections per class; entries start at 0 and are otherwise set only by
			// ClassifyHealth, so every index stays between 0 and 2.
			var cs = new int[3];
			foreach (var v in connState.Values) {
				cs[v]++;
			}

			// The row shows the total, then a lime dot and the class-0 count, a gold dot and the
			// class-1 count, and an orange-red dot and the class-2 count. Each dot sits 20 pixels
			// after the number before it, and each number 12 pixels after its dot.
			g.DrawString(connState.Count.ToString(CultureInfo.CurrentUICulture), drawFont, drawBrush, x, y);
			x += 20;
			g.FillEllipse(Brushes.LimeGreen, x, y + 1, 9, 9);
			x += 12;
			g.DrawString(cs[0].ToString(CultureInfo.CurrentUICulture), drawFont, drawBrush, x, y);
			x += 20;
			g.FillEllipse(Brushes.Gold, x, y + 1, 9, 9);
			x += 12;
			g.DrawString(cs[1].ToString(CultureInfo.CurrentUICulture), drawFont, drawBrush, x, y);
			x += 20;
			g.FillEllipse(Brushes.OrangeRed, x, y + 1, 9, 9);
			x += 12;
			g.DrawString(cs[2].ToString(CultureInfo.CurrentUICulture), drawFont, drawBrush, x, y);

		}

		public override void Work(TokenSet ts) {
			LocalInterface = ts[interfaceIP].GetValue(LocalInterface);
			LocalPort = ts[portIP].GetValue(LocalPort);
			var newOnline = ts[onlineIP].GetValue(Online);
			// The channel is started or stopped only when the online value changes.
			if (newOnline != Online) {
				if (newOnline) StartChannel();
				else StopChannel();
			}
		}

		protected virtual void StartChannel() {
			if (String.IsNullOrWhiteSpace(LocalInterface)) return;
			IPAddress ip;
			// An asterisk listens on all interfaces; any other text must parse as an IP address. A
			// blank or unparsable value returns with the node still offline.
			if (LocalInterface.Trim().Equals("*")) ip = IPAddress.Any;
			else if (!IPAddress.TryParse(LocalInterface, out ip)) return;
			// Codec for protocol messages 
			var codec = new de.torriren.nchannel.codecs.SerializableObjectCodec();
			// Connection provider
			var provider = new TcpServerConnectionProvider {
				LocalInterfaceAddress = ip,
				LocalPort = LocalPort
			};
			// Channel
			Channel = new ServerChannel(codec, provider);
			Channel.EventExceptionHook = EventExceptionHook;
			Channel.ConnectionEstablished += ChannelConnectionEstablishedHandler;
			Channel.ConnectionDestroyed += ChannelConnectionDestroyedHandler;
			Channel.ConnectionHealthChanged += ChannelConnectionHealthChangedHandler;
			Channel.TransmissionResult += ChannelTransmissionResultHandler;
			Channel.StartingFailed += ChannelStartingFailedHandler;
			Channel.Start();
			Online = true;
			SafeRepaintCustomArea();
		}

		protected virtual void StopChannel() {
			ListeningFailed = false;
			Online = false;
			if (Channel != null) {
				Channel.Stop();
				// With no connections the channel is disposed now; otherwise it is parked and its
				// connections closed, and ChannelConnectionDestroyedHandler disposes it when the
				// count reaches zero.
				if (Channel.Connections.Length == 0) {
					Channel.Dispose();
				} else {
					waitingForDisposal.Add(Channel);
					Channel.CloseAllConnections();
				}
				Channel = null;
			}
			SafeRepaintCustomArea();
		}

		private void EventExceptionHook(Exception exception) {
			TraceWarning(0, Resources.ServerNodeBase_NChannelEventError, exception);
		}

		private void ChannelStartingFailedHandler(object sender, ChannelErrorEventArgs e) {
			ListeningFailed = true;
			SafeRepaintCustomArea();
		}

		private void ChannelConnectionEstablishedHandler(object sender, ConnectionEventArgs e) {
			// The connection is entered as class 0 first, because ClassifyHealth ignores
			// connections not in connState.
			connState.Add(e.Connection, 0);
			ClassifyHealth(e.Connection);
			// ServerId is passed as both the message and the transmission handle, so the result
			// handler can recognise a failed identification by comparing the handle.
			Channel.Send(e.Connection, ServerId, ServerId);
		}

		private void ChannelConnectionDestroyedHandler(object sender, ConnectionEventArgs e) {
			// The entry is removed before repainting so the counts exclude it; a parked channel is
			// disposed only once no connections remain.
			connState.Remove(e.Connection);
			SafeRepaintCustomArea();
			var channel = (ServerChannel) sender;
			if (channel.ConnectionCount == 0 && waitingForDisposal.Contains(channel)) {
				waitingForDisposal.Remove(channel);
				channel.Dispose();
			}
		}

		private void ChannelConnectionHealthChangedHandler(object sender, ConnectionHealthEventArgs e) {
			ClassifyHealth(e.Connection);
		}

		private void ClassifyHealth(IConnection c) {
			// Health events for connections not in connState, such as ones already removed, are
			// ignored.
			if (!connState.ContainsKey(c)) return;
			var health = c.Health;
			var healthValue = health.HealthValue;
			int cs;
			// A closed connection is class 2; otherwise a value up to 0 is class 0, up to 0.5
			// class 1 and above that class 2.
			if (health.IsClosed) cs = 2;
			else if (healthValue <= 0) cs = 0;
			else if (healthValue <= 0.5f) cs = 1;
			else cs = 2;

			connState[c] = cs;
			SafeRepaintCustomArea();
		}

		private void ChannelTransmissionResultHandler(object sender, TransmissionResultEventArgs e) {
			if (e.Successful) return;
			// The handle is compared by reference with ServerId to choose between the
			// identification message and the general send-failure message.
			TraceWarning(0, e.TransmissionHandle == ServerId ? Resources.ServerNodeBase_SendingServerIdentificationFailed : Resources.ServerNodeBase_SendingMessageFailed, Name, e.TransmissionHandle, e.Connection);
		}

		protected override void OnDisposing() {
			// The channel is stopped, and disposed or parked, before base.OnDisposing runs.
			StopChannel();
			base.OnDisposing();
		}

	}

}
