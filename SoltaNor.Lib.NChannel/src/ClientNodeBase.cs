/*
 * Base for a visual node that runs one NChannel TCP client, driven by four input ports: online,
 * autoReconnect, address and port. Work copies the port values into properties and starts or stops
 * the client channel whenever the online value changes. The channel's events then set failure
 * flags and a health color, which PaintCustomArea draws as text, a colored bar and four health
 * figures. A stopped channel whose connection is still alive is parked in waitingForDisposal and
 * disposed later by the connection-destroyed handler. Subclasses extend StartChannel and Work to
 * move data and may call NotifyWrongServerTyp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.NChannel.Properties;
using de.torriren.nchannel;
using ConnectionEventArgs = de.torriren.nchannel.ConnectionEventArgs;

namespace SoltaNor.Lib.NChannel {
	public abstract class ClientNodeBase : VisualNode {

		private readonly InPort onlineIP;
		private readonly InPort reconnectIP;
		private readonly InPort addressIP;
		private readonly InPort portIP;

		protected bool Online { get; private set; }
		protected bool Reconnect { get; private set; }
		protected String RemoteAddress { get; private set; }
		protected int RemotePort { get; private set; }
		protected ClientChannel Channel { get; private set; }

		/// <summary>
		/// Holds stopped channels whose connection was not yet disposed at stop time; each is
		/// removed and disposed once its ConnectionDestroyed event finds no connection.
		/// </summary>
		private readonly List<ClientChannel> waitingForDisposal = new List<ClientChannel>();

		private int ConnState { get; set; }
		private Color ConnStateColor { get; set; }

		/// <summary>
		/// Set by the StartingFailed event and cleared only by StopChannel; while set, the address
		/// text is red and the state bar dark red.
		/// </summary>
		protected bool ConnectionFailed { get; private set; }
		protected bool WrongServerTyp { get; private set; }

		protected ClientNodeBase() : base(true, false) {

			// Ports
			onlineIP = new InPort(this, "online", typeof(bool));
			reconnectIP = new InPort(this, "autoReconnect", typeof(bool));
			addressIP = new InPort(this, "address", typeof(String));
			portIP = new InPort(this, "port", typeof(int));

			// Extensions
			AttachExtension(new InPortPersistenceExt());
		}

		public override void OnInitPortDefaults() {
			base.OnInitPortDefaults();

			// Defaults are offline, no automatic reconnect, localhost and port 9000.
			onlineIP.UpdateToken(new Token(false));
			reconnectIP.UpdateToken(new Token(false));
			addressIP.UpdateToken(new Token("localhost"));
			portIP.UpdateToken(new Token(9000));
		}

		protected override void InitVisualization(NodeVisualization nVis) {
			nVis.ClientHeight = 24;
			nVis.ClientWidth = 110;
			base.InitVisualization(nVis);
		}

		protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
			g.SmoothingMode = SmoothingMode.HighQuality;
			var ca = NodeVisualization.ClientRectangle;
			var drawFont = pp.GetFont(ThemeFont.CustomArea);
			ca.Inflate(-2, -2);
			var drawBrush = pp.GetBrush(ThemeColor.CustomAreaForeground);
			// Shows address:port while online, otherwise "offline", in red while a failed start is
			// flagged.
			g.DrawString(
				Online ? RemoteAddress.Trim() + ":" + RemotePort : "offline",
				pp.GetFont(ThemeFont.CustomArea),
				ConnectionFailed ? Brushes.Red : drawBrush,
				ca,
				new StringFormat {
					Alignment = StringAlignment.Center,
					LineAlignment = StringAlignment.Near
				});
			// A new brush is created on each paint, so it is disposed here after filling an
			// 8-pixel bar along the bottom of the inset client area.
			using (var csb = GetConnStateBrush()) {
				g.FillRectangle(csb, ca.Left, ca.Bottom - 8f, ca.Width, 8);
			}
			if (Channel != null && Channel.Connection != null) {
				var health = Channel.Connection.Health;
				// Figures appear only once the health value is above zero: the overall value at
				// the left, then the stream-creation, timeout and interruption protocol states at
				// offsets 35, 60 and 85, each with two decimals.
				if (health.HealthValue > 0) {
					var hy = ca.Bottom - 9;
					DrawHealthVal(g, drawFont, drawBrush, ca.Left, hy, health.HealthValue);
					DrawHealthVal(g, drawFont, drawBrush, ca.Left + 35, hy, health.StreamCreationErrorProtocolState.Value);
					DrawHealthVal(g, drawFont, drawBrush, ca.Left + 60, hy, health.TimeoutProtocolState.Value);
					DrawHealthVal(g, drawFont, drawBrush, ca.Left + 85, hy, health.InterruptionProtocolState.Value);
				}
			}
		}

		private void DrawHealthVal(Graphics g, Font font, Brush brush, float x, float y, float value) {
			string str = value.ToString("0.00");
			g.DrawString(str, font, brush, x, y);
		}

		private Brush GetConnStateBrush() {
			// Checked in order: offline or without a connection gives grey, then a failed start
			// dark red, then a wrong server type blue; only otherwise is the health color used.
			if (!Online || Channel == null || Channel.Connection == null) return new SolidBrush(Color.DarkGray);
			if (ConnectionFailed) return new SolidBrush(Color.DarkRed);
			if (WrongServerTyp) return new SolidBrush(Color.DodgerBlue);
			return new SolidBrush(ConnStateColor);
		}

		public override void Work(TokenSet ts) {
			// Each input is read with the current property value passed to GetValue, so address,
			// port and reconnect are refreshed on every run.
			RemoteAddress = ts[addressIP].GetValue(RemoteAddress);
			RemotePort = ts[portIP].GetValue(RemotePort);
			Reconnect = ts[reconnectIP].GetValue(Reconnect);
			// Passes the reconnect setting to a running channel, so toggling it takes effect
			// without a restart.
			if (Channel != null) Channel.ReconnectClosedConnection = Reconnect;
			var newOnline = ts[onlineIP].GetValue(Online);
			// The channel is started or stopped only when the online value changes, so repeated
			// true tokens open no further channels.
			if (newOnline != Online) {
				if (newOnline) StartChannel();
				else StopChannel();
			}
		}

		protected virtual void StartChannel() {
			// With a blank address the method returns before Online is set, so the node stays
			// offline and a later change of the online input can try again.
			if (String.IsNullOrWhiteSpace(RemoteAddress)) return;
			// Codec for protocol messages 
			var codec = new de.torriren.nchannel.codecs.SerializableObjectCodec();
			// Connection provider
			var provider = new TcpClientConnectionProvider {
				HostName = RemoteAddress,
				Port = RemotePort
			};
			// Channel
			Channel = new ClientChannel(codec, provider);
			Channel.ReconnectClosedConnection = Reconnect;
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
			// Flags are cleared before stopping, so the next start shows no stale failure marks.
			ConnectionFailed = false;
			WrongServerTyp = false;
			Online = false;
			if (Channel != null) {
				Channel.Stop();
				// A channel whose connection is missing or already disposed is disposed at once;
				// otherwise disposal waits for ChannelConnectionDestroyedHandler.
				if (Channel.Connection == null || Channel.Connection.IsDisposed) Channel.Dispose();
				else waitingForDisposal.Add(Channel);
				// With Channel cleared, Work, painting and the state brush treat the node as
				// having no channel.
				Channel = null;
			}
			SafeRepaintCustomArea();
		}

		/// <summary>
		/// For subclasses that detect an incompatible server; the mark shows as a blue bar until
		/// StopChannel clears it.
		/// </summary>
		protected void NotifyWrongServerTyp() {
			WrongServerTyp = true;
			SafeRepaintCustomArea();
		}

		private void EventExceptionHook(Exception exception) {
			TraceWarning(0, "Ein Fehler ist beim Ausführen eines NChannel-Ereignisses aufgetreten.", exception);
		}

		private void ChannelStartingFailedHandler(object sender, ChannelErrorEventArgs e) {
			ConnectionFailed = true;
			SafeRepaintCustomArea();
		}

		private void ChannelConnectionEstablishedHandler(object sender, ConnectionEventArgs e) {
			ClassifyHealth(e.Connection);
		}

		private void ChannelConnectionDestroyedHandler(object sender, ConnectionEventArgs e) {
			SafeRepaintCustomArea();
			var channel = (ClientChannel) sender;
			// Only a parked channel that has lost its connection is disposed here; for the active
			// channel this event only repaints.
			if (channel.Connection == null && waitingForDisposal.Contains(channel)) {
				waitingForDisposal.Remove(channel);
				channel.Dispose();
			}
		}

		private void ChannelConnectionHealthChangedHandler(object sender, ConnectionHealthEventArgs e) {
			ClassifyHealth(e.Connection);
		}

		private void ClassifyHealth(IConnection c) {
			var health = c.Health;
			var healthValue = health.HealthValue;
			int cs;
			// A closed connection is class 2 whatever its value; otherwise a value up to 0 is
			// class 0, up to 0.5 class 1 and above that class 2.
			if (health.IsClosed) cs = 2;
			else if (healthValue <= 0) cs = 0;
			else if (healthValue <= 0.5f) cs = 1;
			else cs = 2;
			ConnState = cs;
			// For health between 0 and 1 the red part rises and the value held in blue, passed as
			// the green component, falls, each capped at 255. For example, 0.25 gives (127, 255,
			// 0), 0.5 gives (255, 255, 0) and 0.75 gives (255, 127, 0).
			var red = Math.Min(healthValue*2.0f, 1);
			var blue = Math.Min((1.0f - healthValue)*2.0f, 1);
			ConnStateColor = Color.FromArgb((int) (red*255), (int) (blue*255), 0);
			SafeRepaintCustomArea();
		}

		private void ChannelTransmissionResultHandler(object sender, TransmissionResultEventArgs e) {
			// Only failed transmissions are traced, with the node name and the exception.
			if (e.Successful) return;
			TraceWarning(0, Resources.Client_SendingMessageFailed, Name, e.Exception);
		}

		protected override void OnDisposing() {
			// The channel is stopped, and disposed or parked, before base.OnDisposing runs.
			StopChannel();
			base.OnDisposing();
		}

	}

}
