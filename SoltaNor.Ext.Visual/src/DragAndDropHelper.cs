using System;

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual {
	/// <summary>
	/// Hilfsklasse für die Unterstützung von Drag&Drop von neuen Knoten, deren Erzeugung von einer UI-Factory (siehe ICustomNodeFactory)
	/// geleistet wird. Die Hilfsklasse soll nur vom DoD-Editor verwendet werden, da der Datenaustausch im Rahmen des D&Ds noch nicht
	/// benutzer-definiert werden kann und somit einem impliziten Vertragsabschluss mit dem DoD-Editor erfüllt.
	/// </summary>
	public static class DragAndDropHelper {
		/// <summary>
		/// Erster String im mehrteiligen New-Node-Drag&Drop-String.
		/// </summary>
		public const string DRAG_DROP_ID = "SoltaNors_NewNode";

		/// <summary>
		/// Führt das Starten eines Drag&Drop-Vorgangs für Dynamic-Nodes durch. Für die Erzeugung des/der Knoten ist eine UI-Factory zuständig,
		/// welche für den Erzeugungsvorgang registriert wird. Bei erfolgreichem Abschluss des Drag&Drops wird das festgelegte Callback aufgerufen.
		/// </summary>
		/// <param name="factory">Zuständige UI-Factory für die Erzeugung der/des neuen Knoten(s).</param>
		/// <returns>SoltaNors-Drag&Drop-String.</returns>
		public static string StartDragAndDrop(ICustomNodeFactory factory) {
			// The factory is registered before the drag starts; the returned id is the only link
			// from the dropped text back to it, so it must travel as the second line.
			string factoryId = NodeFactory.RegisterCustomFactory(factory);
			// Format is two lines: the fixed marker, then the factory id. EndDragAndDrop rejects
			// anything that does not split into exactly these two non-empty lines.
			string dropData = DRAG_DROP_ID + Environment.NewLine + factoryId;
			return (dropData);
		}

		/// <summary>
		/// Führt das Beenden eines Drag&Drop-Vorgangs für Dynamic-Nodes durch. Das festgelegte Callback wird aufgerufen.
		/// </summary>
		/// <param name="data">Daten des Drag&Drop.</param>
		/// <param name="callback">Callback zur Erzeugung des neuen Knotens</param>
		/// <param name="dropInfo">Aufrufinformatione zur Ableitung der Erzeugungsparameter des neuen Knotens (bspw. für Position).</param>
		public static void EndDragAndDrop(IDataObject data, NodeCreationCallback callback, object dropInfo) {
			// Throws InvalidCastException if the data is not a string, and Split fails on null
			// when no string format is present.
			string stream = (string)data.GetData(DataFormats.StringFormat);
			// RemoveEmptyEntries drops blank lines, so a trailing newline still yields two parts.
			string[] parts = stream.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 2)
				throw new DragAndDropDataParseException("Die Drag&Drop-Daten enthalten nicht genau zwei Textzeilen.");
			if (parts[0] != DRAG_DROP_ID)
				throw new DragAndDropDataParseException("Die Drag&Drop-Daten können keiner Knotenerzeugung zugeordnet werden.");

			// A null result means the id is unknown to NodeFactory.
			ICustomNodeFactory factory = NodeFactory.UseCustomFactory(parts[1]);
			if (factory == null)
				throw new InvalidOperationException("Unter dem übergenen Ticket wurde keine Knoten-Factory gefunden.");

			List<CustomNodeFactoryVariation> variations = new List<CustomNodeFactoryVariation>(factory.GetVariations());
			// One variation creates the node at once; several open a menu, so node creation then
			// happens later, in the click handler, after this method has returned.
			if (variations.Count == 0)
				throw new NodeCreationException("Die Knoten-Factory bietet keine Variationen an.");
			else if (variations.Count == 1)
				CreateNode(new CreationDescriptor(factory, variations[0], callback, dropInfo));
			else
				ShowVariationsMenu(factory, variations, callback, dropInfo);
		}

		/// <summary>
		/// Only the factory call is wrapped; exceptions from the callback propagate unchanged.
		/// </summary>
		private static void CreateNode(CreationDescriptor creation) {
			INode node;
			try {
				node = creation.Factory.CreateNode(creation.Variation);
			} catch(Exception e) {
				throw new NodeCreationException("Beim Aufruf der Knoten-Factory wurde eine Ausnahme abgefangen.", e);
			}
			creation.Callback(node, creation.DropInfo);
		}

		private static void ShowVariationsMenu(ICustomNodeFactory factory, List<CustomNodeFactoryVariation> variations, NodeCreationCallback callback, object dropInfo) {
			ContextMenuStrip contextMenu = new ContextMenuStrip();
			// Sorting reorders the caller's list in place; Caption must not be null or CompareTo
			// throws.
			variations.Sort((v1, v2) => v1.Caption.CompareTo(v2.Caption));
			foreach(CustomNodeFactoryVariation variation in variations) {
				ToolStripMenuItem item = new ToolStripMenuItem(variation.Caption, null, VariationMenuItem_Click);
				// Each item carries its own descriptor so the shared click handler needs no other
				// state.
				item.Tag = new CreationDescriptor(factory, variation, callback, dropInfo);
				contextMenu.Items.Add(item);
			}
			// Shown at the current mouse position, not at a position derived from dropInfo.
			contextMenu.Show(Cursor.Position);
		}

		private static void VariationMenuItem_Click(object sender, EventArgs e) {
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			CreationDescriptor creation = (CreationDescriptor)item.Tag;
			CreateNode(creation);
		}

		/// <summary>
		/// Hilfsklasse, welche alle notwendigen Informationen für die Erstellung bündelt.
		/// </summary>
		private class CreationDescriptor {
			/// <summary>
			/// UI-Factory
			/// </summary>
			public ICustomNodeFactory Factory { get; private set; }

			/// <summary>
			/// Auszuführende Variation
			/// </summary>
			public CustomNodeFactoryVariation Variation { get; private set; }

			/// <summary>
			/// Spezifisches Callback
			/// </summary>
			public NodeCreationCallback Callback { get; private set; }

			/// <summary>
			/// Spezifische dropInfo
			/// </summary>
			public object DropInfo { get; private set; }

			/// <summary>
			/// Bundles everything CreateNode needs so a deferred menu click can run the same path
			/// as an immediate creation.
			/// </summary>
			public CreationDescriptor(ICustomNodeFactory factory, CustomNodeFactoryVariation variation, NodeCreationCallback callback, object dropInfo) {
				this.Factory = factory;
				this.Variation = variation;
				this.Callback = callback;
				this.DropInfo = dropInfo;
			}
		}
	}
}
