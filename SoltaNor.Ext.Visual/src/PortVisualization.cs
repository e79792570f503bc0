using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SoltaNor.Model;
using SoltaNor.Core;
using SoltaNor.Persistence;

namespace SoltaNor.Ext.Visual
{
	/// <summary>
	/// This class represents a <c>Pin</c> on a port.
	/// </summary>
	public class Pin : IXmlSerializable
	{
		/// <summary>
		/// The owner <c>PortVisualization</c>.
		/// </summary>
		private readonly PortVisualization iPVis;

		/// <summary>
		/// The relative x pos.
		/// </summary>
		private float relPosX;

		/// <summary>
		/// The relative y pos.
		/// </summary>
		private float relPosY;

		/// <summary>
		/// The position mode of this pin.
		/// </summary>
		private PinPositionMode posMode;

		/// <summary>
		/// Creates a new <c>Pin</c>.
		/// </summary>
		/// <param name="iPVis">The owner <c>PortVisualization</c>.</param>
		public Pin(PortVisualization iPVis) : this(iPVis, 0.0f, 0.0f)
		{
		}

		/// <summary>
		/// Creates a new <c>Pin</c>.
		/// </summary>
		/// <param name="iPVis">The owner <c>PortVisualization</c>.</param>
		/// <param name="posX">The x position of this <c>Pin</c>.</param>
		/// <param name="posY">The y position of this <c>Pin</c>.</param>
		public Pin(PortVisualization iPVis, float posX, float posY) : this(iPVis, posX, posY, PinPositionMode.ABSOLUTE)
		{
		}

		/// <summary>
		/// Creates a new <c>Pin</c>.
		/// </summary>
		/// <param name="iPVis">The owner <c>PortVisualization</c>.</param>
		/// <param name="posX">The x position of this <c>Pin</c>.</param>
		/// <param name="posY">The y position of this <c>Pin</c>.</param>
		/// <param name="posMode">The position mode of this <c>Pin</c>.</param>
		public Pin(PortVisualization iPVis, float posX, float posY, PinPositionMode posMode)
		{
			// The owner must be set first, because FlatPosition reads PosX and PosY, which resolve
			// through it in the INPORT and OUTPORT modes.
			this.iPVis = iPVis;

			this.relPosX = posX;
			this.relPosY = posY;
			this.posMode = posMode;

			// Clamping runs before the pin is registered, so the owner's list never holds a pin
			// above or left of 16. With the defaults (0, 0, ABSOLUTE) the pin ends up at (16, 16).
			FlatPosition();
			
			// The constructor registers the pin with its owner and marks the graph dirty. Callers
			// must not call AddPin again, or the pin is listed twice. The owner must be an InPort
			// visualization that is already attached, since AddPin uses its pin list and port.
			iPVis.AddPin(this);
		}

		/// <summary>
		/// Checks if the given position is on or in this <c>Pin</c>.
		/// </summary>
		/// <param name="x">The x position to test.</param>
		/// <param name="y">The y position to test.</param>
		/// <returns>True, if the given position is inside this <c>Pin</c>, otherwise false.</returns>
		public bool IsMouseInside(float x, float y)
		{
			// The hit area is the square around the center, not the circle, so points near the
			// corners of the square also count as hits.
			float r = Radius;
			RectangleF rect = new RectangleF(PosX - r, PosY - r, r * 2, r * 2);
			return rect.Contains(x, y);
		}

		/// <summary>
		/// Returns the absolute position of this <c>Pin</c>.
		/// </summary>
		/// <returns>The absolute position.</returns>
		public PointF GetPos()
		{
			return new PointF(PosX, PosY);
		}

		/// <summary>
		/// The radius of this <c>Pin</c>.
		/// </summary>
		public float Radius
		{
			get
			{
				return 5.0f;
			}
		}

		/// <summary>
		/// The <c>PortVisualization</c> of the owner <c>InPort</c>.
		/// </summary>
		public PortVisualization InPortVisualization
		{
			get
			{
				return iPVis;
			}
		}

		/// <summary>
		/// The <c>PortVisualization</c> of the connected <c>OutPort</c>.
		/// </summary>
		public PortVisualization OutPortVisualization
		{
			get
			{
				return iPVis.GetConnectedOutPortVisualization();
			}
		}

		/// <summary>
		/// The x position of this <c>Pin</c>.
		/// </summary>
		public float PosX
		{
			get
			{
				// Stored values mean different things in each mode. ABSOLUTE holds graph
				// coordinates. INPORT and OUTPORT hold offsets from that port's absolute position.
				// OUTPORT needs a connected out port to resolve.
				switch (posMode)
				{
					case PinPositionMode.ABSOLUTE:
						{
							return relPosX;
						}

					case PinPositionMode.INPORT:
						{
							return relPosX + iPVis.PosX;
						}

					case PinPositionMode.OUTPORT:
						{
							return relPosX + OutPortVisualization.PosX;
						}

					default:
						{
							return 0.0f;
						}
				}
			}

			set
			{
				// The offset is computed against the reference port's position at the time of the
				// set. The pin then follows that port when it moves later.
				switch (posMode)
				{
					case PinPositionMode.ABSOLUTE:
						{
							relPosX = value;
							break;
						}

					case PinPositionMode.INPORT:
						{
							relPosX = value - iPVis.PosX;
							break;
						}

					case PinPositionMode.OUTPORT:
						{
							relPosX = value - OutPortVisualization.PosX;
							break;
						}
				}

				// Clamping happens after the new value is stored, so setting PosX = 10 stores a
				// position of 16. The pin ends up 6 units further right than requested.
				FlatPosition();

				// Any position change marks the owning graph dirty. This requires the port to
				// belong to a node that is in a graph.
				iPVis.OwnerPort.Parent.Graph.Dirty = true;
			}
		}

		/// <summary>
		/// The y position of this <c>Pin</c>.
		/// </summary>
		public float PosY
		{
			get
			{
				switch (posMode)
				{
					case PinPositionMode.ABSOLUTE:
						{
							return relPosY;
						}

					case PinPositionMode.INPORT:
						{
							return relPosY + iPVis.PosY;
						}

					case PinPositionMode.OUTPORT:
						{
							return relPosY + OutPortVisualization.PosY;
						}

					default:
						{
							return 0.0f;
						}
				}
			}

			set
			{
				switch (posMode)
				{
					case PinPositionMode.ABSOLUTE:
						{
							relPosY = value;
							break;
						}

					case PinPositionMode.INPORT:
						{
							relPosY = value - iPVis.PosY;
							break;
						}

					case PinPositionMode.OUTPORT:
						{
							relPosY = value - OutPortVisualization.PosY;
							break;
						}
				}

				FlatPosition();

				iPVis.OwnerPort.Parent.Graph.Dirty = true;
			}
		}

		/// <summary>
		/// Gets and sets the position mode of this pin.
		/// </summary>
		public PinPositionMode PositionMode
		{
			get
			{
				return posMode;
			}

			set
			{
				// Update position variables
				switch (posMode)
				{
					case PinPositionMode.ABSOLUTE:
						{
							switch (value)
							{
								case PinPositionMode.INPORT:
									{
										relPosX -= iPVis.PosX;
										relPosY -= iPVis.PosY;
										break;
									}

								case PinPositionMode.OUTPORT:
									{
										relPosX -= OutPortVisualization.PosX;
										relPosY -= OutPortVisualization.PosY;
										break;
									}
							}
							break;
						}

					case PinPositionMode.INPORT:
						{
							switch (value)
							{
								case PinPositionMode.ABSOLUTE:
									{
										relPosX += iPVis.PosX;
										relPosY += iPVis.PosY;
										break;
									}

								case PinPositionMode.OUTPORT:
									{
										relPosX += iPVis.PosX - OutPortVisualization.PosX;
										relPosY += iPVis.PosY - OutPortVisualization.PosY;
										break;
									}
							}
							break;
						}

					case PinPositionMode.OUTPORT:
						{
							switch (value)
							{
								case PinPositionMode.ABSOLUTE:
									{
										relPosX += OutPortVisualization.PosX;
										relPosY += OutPortVisualization.PosY;
										break;
									}

								case PinPositionMode.INPORT:
									{
										relPosX += OutPortVisualization.PosX - iPVis.PosX;
										relPosY += OutPortVisualization.PosY - iPVis.PosY;
										break;
									}
							}
							break;
						}
				}

				// Set variables
				posMode = value;

				FlatPosition();

				iPVis.OwnerPort.Parent.Graph.Dirty = true;
			}
		}

		/// <summary>
		/// Gets and sets the raw, relative x position.
		/// </summary>
		public float RelPosX
		{
			get
			{
				return relPosX;
			}

			set
			{
				// A raw write: no clamping to 16, no dirty flag, and the value is interpreted in
				// the current mode.
				relPosX = value;
			}
		}

		/// <summary>
		/// Gets and sets the raw, relative y position.
		/// </summary>
		public float RelPosY
		{
			get
			{
				return relPosY;
			}

			set
			{
				// A raw write: no clamping to 16, no dirty flag, and the value is interpreted in
				// the current mode.
				relPosY = value;
			}
		}

		/// <summary>
		/// Sets the position so that the x and y position are at least 16.
		/// </summary>
		private void FlatPosition()
		{
			// The clamp shifts the stored value by the shortfall, so it works in every mode. For
			// example, absolute x = 10 gains 6 and becomes 16. Values of 16 or more are left
			// untouched.
			float x = PosX;
			if (x < 16.0f)
			{
				relPosX += 16.0f - x;
			}

			float y = PosY;
			if (y < 16.0f)
			{
				relPosY += 16.0f - y;
			}
		}

		#region IXmlSerializable Members

		/// <summary>
		/// (Reserved for future use)
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// This reads a <c>Pin</c> from the source.
		/// </summary>
		/// <param name="reader">The source to read from.</param>
		public void ReadXml(XmlReader reader)
		{
			// This advances to the next Pin element. If none follows, the pin keeps the values set
			// by its constructor.
			if (reader.ReadToFollowing("Pin"))
			{
				reader.MoveToAttribute("relPosX");
				// The values are assigned directly, without FlatPosition, so loaded coordinates
				// are kept even if they are below 16.
				relPosX = reader.ReadContentAsFloat();

				reader.MoveToAttribute("relPosY");
				relPosY = reader.ReadContentAsFloat();

				reader.MoveToAttribute("posMode");
				// Enum.Parse throws if the stored name is not a PinPositionMode member.
				posMode = (PinPositionMode)Enum.Parse(typeof(PinPositionMode), reader.ReadContentAsString());
			}
		}

		/// <summary>
		/// This writes the <c>Pin</c> to the destination.
		/// </summary>
		/// <param name="writer">The destination to write to.</param>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Pin");

			writer.WriteStartAttribute("relPosX");
			// Only the raw relative values and the mode are written. The absolute position is
			// rebuilt from the ports on load.
			writer.WriteValue(relPosX);
			writer.WriteEndAttribute();

			writer.WriteStartAttribute("relPosY");
			writer.WriteValue(relPosY);
			writer.WriteEndAttribute();

			// The mode is stored by name rather than by number, so the value must parse back with
			// Enum.Parse in ReadXml.
			writer.WriteAttributeString("posMode", Enum.GetName(typeof(PinPositionMode), posMode));

			writer.WriteEndElement();
		}
		#endregion
	}

	/// <summary>
	/// This class represents an <c>Extension</c> for <c>Port</c>s in the VisualNode extension.
	/// </summary>
	public class PortVisualization : IExtension<IPort>, IStorable, IXmlSerializable
	{
		/// <summary>
		/// The constant extension ID for the <c>PortVisualization</c> class.
		/// </summary>
		public const string EXT_ID = "DNVisual:VisualPort";

		/// <summary>
		/// The owner port.
		/// </summary>
		private IPort port;

		/// <summary>
		/// The owner <c>NodeVisualization</c> instance.
		/// </summary>
		private NodeVisualization nodeVis;

		/// <summary>
		/// The X position of the port relative from the left top of the owner node.
		/// </summary>
		private float posX;

		/// <summary>
		/// The Y position of the port relative from the left top of the owner node.
		/// </summary>
		private float posY;

		/// <summary>
		/// Contains all <c>Pin</c> instances attached to this <c>PortVisualization</c> instance.
		/// </summary>
		private List<Pin> pins;

		/// <summary>
		/// Gets the <c>PortVisualization</c> from a <c>Port</c>.
		/// If there is no <c>PortVisualization</c> attached to the <c>Port</c> instance, this
		/// method will create a new instance and attach it.
		/// </summary>
		/// <param name="port">The owner-<c>Port</c>.</param>
		/// <returns>The <c>PortVisualization</c> instance attached to port.</returns>
		public static PortVisualization GetFrom(IPort port)
		{
			// If an extension with this ID exists but is not a PortVisualization, the as-cast
			// returns null.
			if (port.IsExtensionSupported(EXT_ID))
			{
				return port.GetExtension(EXT_ID) as PortVisualization;
			}
			else
			{
				PortVisualization pV = new PortVisualization();

				// Attaching triggers AfterAttaching, which sets the port and, for InPorts, creates
				// the pin list.
				port.AttachExtension(pV);

				return pV;
			}
		}


		#region Private Members

		/// <summary>
		/// The current port orientation.
		/// </summary>
		private PortOrientation orientation = PortOrientation.BOTTOM;

		#endregion

		#region Konstruktors

		/// <summary>
		/// Creates a new <c>PortVisualization</c> instance.
		/// </summary>
		/// <param name="orientation">The orientation of the port.</param>
		/// <param name="sortIndex">Index for automatic sorting of the port in a list.</param>
		public PortVisualization( PortOrientation orientation, int sortIndex = 0 )
		{
			this.orientation = orientation;
			SortIndex = sortIndex;
		}

		/// <summary>
		/// Creates a new <c>PortVisualization</c> instance. -- Needed for serialization.
		/// </summary>
		public PortVisualization()
		{
		}

		#endregion

		/// <summary>
		/// Gets and sets the current port orientation.
		/// </summary>
		public PortOrientation Orientation
		{
			get
			{
				return orientation;
			}

			set
			{
				orientation = value;
			}
		}

		/// <summary>
		/// Index for sorting of port lists.
		/// </summary>
		public int SortIndex
		{
			get;
			set;
		}

		/// <summary>
		/// Checks if the mouse position is inside the port's rectangle.
		/// </summary>
		/// <param name="x">The x position of the mouse.</param>
		/// <param name="y">The y position of the mouse.</param>
		/// <returns>True, if the mouse is inside of the port's rectangle, otherwise false.</returns>
		public bool IsMouseInside(float x, float y)
		{
			// The hit test uses the port's square of side 2 * Radius (8) around its absolute
			// position.
			return Rectangle.Contains(x, y);
		}

		/// <summary>
		/// The <c>RectangleF</c> which represents the bounds of the <c>Port</c>.
		/// </summary>
		public RectangleF Rectangle
		{
			get
			{
				float r = Radius;
				return new RectangleF(PosX - r, PosY - r, r * 2, r * 2);
			}
		}

		/// <summary>
		/// Gets the pin at index.
		/// </summary>
		/// <param name="index">The index of the <c>Pin</c>.</param>
		public Pin GetPin(int index)
		{
			// Throws if the index is out of range. Only InPorts have a list to index.
			return pins[index];
		}

		/// <summary>
		/// Adds a <c>Pin</c> to the port.
		/// </summary>
		/// <param name="pin">The <c>Pin</c>.</param>
		public void AddPin(Pin pin)
		{
			// Pins are only registered by the Pin constructor, which ends up calling this method.
			pins.Add(pin);
			port.Parent.Graph.Dirty = true;
		}

		/// <summary>
		/// Removes a <c>Pin</c> from the port.
		/// </summary>
		/// <param name="pin">The <c>Pin</c>.</param>
		public void RemovePin(Pin pin)
		{
			pins.Remove(pin);
			port.Parent.Graph.Dirty = true;
		}

		/// <summary>
		/// Removes all <c>Pin</c>s from the port.
		/// </summary>
		public void RemoveAllPins()
		{
			pins.Clear();
			port.Parent.Graph.Dirty = true;
		}

		/// <summary>
		/// Searches for a <c>Pin</c> at position.
		/// </summary>
		/// <param name="x">The x position.</param>
		/// <param name="y">The y position.</param>
		/// <returns>If found, the <c>Pin</c> otherwise null.</returns>
		public Pin GetPinByMouse(float x, float y)
		{
			// Pins are tested in list order and the first hit wins, so overlapping pins resolve to
			// the earliest added.
			foreach (Pin pin in pins)
			{
				if (pin.IsMouseInside(x, y))
				{
					return pin;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the connected out port visualization.
		/// </summary>
		/// <returns>If the current port is an <c>InPort</c> and it is connected, returns the <c>PortVisualization</c> of the connected <c>OutPort</c>, otherwise <c>null</c>.</returns>
		public PortVisualization GetConnectedOutPortVisualization()
		{
			// This returns null for OutPorts and for unconnected InPorts. Pins in OUTPORT mode
			// need a non-null result here.
			if (port is InPort)
			{
				InPort inPort = (InPort)port;
				if (inPort.IsConnected)
				{
					OutPort outPort = inPort.ConnectedOutPort;
					// The cast assumes the connected out port carries this extension. It throws if
					// the extension has a different type.
					return ((PortVisualization)outPort.GetExtension(EXT_ID));
				}
			}

			return null;
		}

		/// <summary>
		/// The owner <c>NodeVisualization</c>.
		/// </summary>
		public NodeVisualization NodeVisualization
		{
			get
			{
				// The node visualization is looked up on first access and then cached, and the
				// cache is cleared on detach.
				if (nodeVis == null)
				{
					nodeVis = (NodeVisualization)port.Parent.GetExtension("DNVisual:VisualNode");
				}

				return nodeVis;
			}
		}

		/// <summary>
		/// The raw port.
		/// </summary>
		public IPort OwnerPort
		{
			get
			{
				return port;
			}
		}

		/// <summary>
		/// The relative x position from the left side of the port's Node.
		/// </summary>
		public float RelPosX
		{
			get
			{
				return posX;
			}

			set
			{
				// Assigning the same value does not mark the graph dirty.
				if (posX != value)
				{
					posX = value;

					// Unlike the pin methods, this setter tolerates a port without a parent or
					// graph.
					if (port.Parent != null) if (port.Parent.Graph != null) port.Parent.Graph.Dirty = true;
				}
			}
		}

		/// <summary>
		/// The relative y position from the top side of the port's Node.
		/// </summary>
		public float RelPosY
		{
			get
			{
				return posY;
			}

			set
			{
				if (posY != value)
				{
					posY = value;

					if (port.Parent != null) if (port.Parent.Graph != null) port.Parent.Graph.Dirty = true;
				}
			}
		}

		/// <summary>
		/// The absolute x position on the <c>GraphView</c>.
		/// </summary>
		public float PosX
		{
			get
			{
				// The absolute position is the node's position plus the offset, so ports move with
				// their node.
				return NodeVisualization.PosX + posX;
			}
		}

		/// <summary>
		/// The absolute y position on the <c>GraphView</c>.
		/// </summary>
		public float PosY
		{
			get
			{
				return NodeVisualization.PosY + posY;
			}
		}

		/// <summary>
		/// The radius of the <c>Port</c>.
		/// </summary>
		public float Radius
		{
			get
			{
				return 4.0f;
			}
		}

		#region Pin Methods

		/// <summary>
		/// The number of pins.
		/// </summary>
		public int PinCount
		{
			get
			{
				// Only InPorts get a pin list, in AfterAttaching. Calling this on any other port
				// throws.
				if (pins == null) throw new InvalidOperationException("Nur InPorts haben Pins.");
				return pins.Count;
			}
		}

		/// <summary>
		/// The list op all pins.
		/// </summary>
		public IList<Pin> Pins
		{
			get
			{
				if (pins == null)
				{
					// Non-InPorts get a fresh empty list, so callers can enumerate without
					// checking the port kind.
					return new List<Pin>();
				}
				// The read-only wrapper keeps callers from editing the list. AddPin and RemovePin
				// do mark the graph dirty.
				return pins.AsReadOnly();
			}
		}
		#endregion
		#region IXmlSerializable Members

		/// <summary>
		/// (Reserved for future use)
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the <c>PortVisualization</c> instance from the reader.
		/// </summary>
		/// <param name="reader">The source.</param>
		public void ReadXml(XmlReader reader)
		{
			// Read pin informations if this is an inPort
			if (port is InPort)
			{
				// The Pin constructor appends each pin, so loading adds to any pins already
				// present instead of replacing them.
				if (reader.ReadToFollowing("PinList"))
				{
					// Read number of pins
					reader.MoveToAttribute("count");
					// A count that does not match the number of Pin elements leaves extra pins at
					// their constructor default of (16, 16).
					int len = reader.ReadContentAsInt();

					// Read pins
					for (int i = 0; i < len; i++)
					{
						// The pin is created, clamped and registered before its saved values are
						// read over it.
						Pin newPin = new Pin(this);
						newPin.ReadXml(reader);
					}
				}
			}
		}

		/// <summary>
		/// Writes the <c>PortVisualization</c> instance to the writer.
		/// </summary>
		/// <param name="writer">The destination.</param>
		public void WriteXml(XmlWriter writer)
		{
			// Write pin informations if this is an inPort
			if (port is InPort)
			{
				writer.WriteStartElement("PinList");
				// The count is written first because ReadXml uses it to decide how many Pin
				// elements to read.
				writer.WriteAttributeString("count", pins.Count.ToString());

				foreach (Pin pin in pins)
				{
					pin.WriteXml(writer);
				}

				writer.WriteEndElement();
			}
		}
		#endregion

		#region IExtension Members

		/// <summary>
		/// This property returns the extension-ID of this plug-in.
		/// </summary>
		public string Id
		{
			get
			{
				return EXT_ID;
			}
		}

		/// <summary>
		/// (Reserved for future use.)
		/// </summary>
		/// <param name="g">(Reserved for future use.)</param>
		public void AfterAttaching(IPort g)
		{
			port = g;

			if (g is InPort)
			{
				// Pin storage and the connection handler exist only for InPorts. The pin methods
				// that use the list therefore need an InPort.
				pins = new List<Pin>();
				g.ConnectionChange += new ConnectionChangedHandler(p_ConnectionChange);
			}
		}

		/// <summary>
		/// This method is called when the port is connected/disconnected.
		/// </summary>
		/// <param name="changedPort">The port which was changed.</param>
		/// <param name="count">The number of connections.</param>
		private void p_ConnectionChange(IPort changedPort, int count)
		{
			// Pins are dropped once the port has no connections left. A new connection starts with
			// none.
			if (count == 0)
			{
				if (pins != null)
				{
					pins.Clear();
				}
			}
		}



		/// <summary>
		/// (Reserved for future use.)
		/// </summary>
		/// <param name="p">(Reserved for future use.)</param>
		public void AfterDetaching(IPort p)
		{
			if (p is InPort)
			{
				// A new delegate removes the earlier one because delegates compare equal by target
				// and method.
				p.ConnectionChange -= new ConnectionChangedHandler(p_ConnectionChange);
			}

			port = null;
			nodeVis = null;
			// After detaching, the pin and port methods that dereference these fields can no
			// longer be used.
			pins = null;
		}
		#endregion

		#region Rebuilding Support

		/// <summary>
		/// This method is called when the storing process is started.
		/// </summary>
		/// <param name="pw">The destination.</param>
		public void OnStore(IPropertyWriter pw)
		{
			// The property writer is handed this object, so the saved data comes from WriteXml.
			pw.WritePropertyObject("pins", this);
		}

		/// <summary>
		/// (Reserved for future use)
		/// </summary>
		/// <param name="pr">(Reserved for future use)</param>
		public void OnRestore(IPropertyReader pr)
		{
			pr.ReadPropertyAsObject("pins", this);
		}

		/// <summary>
		/// (Reserved for future use)
		/// </summary>
		public void AfterRestoring()
		{
		}
		#endregion

		/// <summary>
		/// Gets whether the extension has to be serialized or not.
		/// </summary>
		public bool IsUsingStorage
		{
			get
			{
				// Only serialize if Pin instances have been created.
				return pins != null && pins.Count > 0;
			}
		}
	}
}
