/*
 * A graph-bound cockpit that turns each cockpit extension into an HTML-rendering control view,
 * indexes those views by cockpit control ID and writes the whole cockpit as an HTML fragment to a
 * stream. Only the root cockpit, built with nested false, owns the index: it fills it recursively
 * at construction and then subscribes to its own add and remove events. Sub-cockpits come from
 * CreateCockpit with nested true and have no index, so ID lookups must go through the root.
 * Rendering walks controls depth-first and wraps each sub-cockpit in a section. HtmlWriter tracks
 * open tags on a stack for indentation and closing, and Attr formats escaped attribute pairs.
 */
namespace SoltaNor.Ext.Remoting.Cockpit
{
	using SoltaNor.Core;
	using SoltaNor.Ext.Cockpit;
	using SoltaNor.Ext.Cockpit.Model;
	using SoltaNor.Ext.Remoting.Model;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Stream = System.IO.Stream;

	internal class GraphCockpit : CockpitBase<CockpitControlBase>
	{
		private const string EXT_ID = "DNExtRemoting:Cockpit";

		/// <summary>
		/// Stays null for nested cockpits; FillLookup and GetControlById test for null to tell a
		/// nested cockpit from the root.
		/// </summary>
		private readonly Dictionary<string, CockpitControlBase> lookup;

		public GraphCockpit(IGraph graph, bool nested = false)
			: base(EXT_ID, graph)
		{
			if (!nested)
			{
				this.lookup = new Dictionary<string, CockpitControlBase>();
				// Dictionary.Add throws if two controls anywhere in the tree share an ID, or if an
				// ID is null.
				FillLookup(this);
				this.CockpitControlAdded += CockpitControlAddedHandler;
				this.CockpitControlRemoved += CockpitControlRemovedHandler;
			}
		}

		/// <summary>
		/// Recurses depth-first, indexing this cockpit's controls before those of each sub-cockpit.
		/// </summary>
		private void FillLookup(CockpitBase<CockpitControlBase> cockpit)
		{
			if (this.lookup == null)
				throw new InvalidOperationException();

			foreach (CockpitControlBase cview in cockpit.ControlViews)
				this.lookup.Add(cview.Extension.CockpitControlId, cview);
			foreach (CockpitBase<CockpitControlBase> sub in cockpit.SubCockpits)
				this.FillLookup(sub);
		}

		private void CockpitControlAddedHandler(object sender, CockpitControlViewEventArgs<CockpitControlBase> e)
		{
			var cockpitControlId = e.View.Extension.CockpitControlId;
			// A control without an ID is logged and left out of the index, so GetControlById
			// cannot find it.
			if (cockpitControlId == null)
			{
				CoreTrace.Warning(0, "Error indexing cockpit control: No cockpit control ID.");
				return;
			}
			// Add throws if the ID is already indexed.
			this.lookup.Add(cockpitControlId, e.View);
		}

		private void CockpitControlRemovedHandler(object sender, CockpitControlViewEventArgs<CockpitControlBase> e)
		{
			var cockpitControlId = e.View.Extension.CockpitControlId;
			if (cockpitControlId == null)
				return;
			this.lookup.Remove(cockpitControlId);
		}

		/// <summary>
		/// Returns null for an unknown ID; a null ID makes TryGetValue throw ArgumentNullException.
		/// </summary>
		public CockpitControlBase GetControlById(string cockpitControlId)
		{
			if (this.lookup == null)
				throw new NotSupportedException("Nested cockpits do not have a lookup table for cockpit control IDs. Use the root cockpit instead.");

			CockpitControlBase control;
			if (!this.lookup.TryGetValue(cockpitControlId, out control))
				return null;
			return control;
		}


		protected override CockpitBase<CockpitControlBase> CreateCockpit(IGraph graph, string title)
		{
			// Passing true leaves the sub-cockpit without its own lookup table.
			return new GraphCockpit(graph, true)
			{
				Title = title,
			};
		}

		protected override CockpitControlBase CreateControlView(CockpitExtension ce)
		{
			// The type tests run in this order and the first match wins; any other extension gets
			// a NotSupportedControl.
			if (ce is TriggerCockpitExtension)
				return new TriggerControl(EXT_ID, ce);
			if (ce is BooleanCockpitExtension)
				return new BooleanControl(EXT_ID, ce);
			if (ce is StringCockpitExtension)
				return new StringControl(EXT_ID, ce);
			if (ce is EnumCockpitExtension)
				return new EnumControl(EXT_ID, ce);
			if (ce is NumericCockpitExtension)
				return new NumericControl(EXT_ID, ce);
			if (ce is TextDisplayCockpitExtension)
				return new TextDisplayControl(EXT_ID, ce);
			if (ce is ImageDisplayCockpitExtension)
				return new ImageDisplayControl(EXT_ID, ce);

			return new NotSupportedControl(EXT_ID, ce);
		}

		public void Render(CockpitViewModel cockpitView, Stream s)
		{
			StreamWriter wr = new StreamWriter(s);
			HtmlWriter hw = new HtmlWriter(wr);
			if (!this.IsEmpty)
			{
				this.RenderControls(cockpitView, hw);
				// Closes any tags a control left open, so the script tag is written at the top
				// level.
				hw.EndAll();
				hw.WriteTag("script", "initUI();", new Attr("type", "text/javascript"));
			}
			else
			{
				hw.WriteTag("div", "The cockpit contains no controls.", new Attr("class", "cmsg"));
			}
			// Disposing the StreamWriter flushes the output and also closes the stream the caller
			// passed in.
			wr.Dispose();
		}

		private void RenderControls(CockpitViewModel cockpitView, HtmlWriter hw)
		{
			foreach (CockpitControlBase cview in this.ControlViews)
			{
				cview.RenderHead(hw, cockpitView);
				cview.RenderContent(hw, cockpitView);
				cview.RenderFoot(hw, cockpitView);
			}
			// Casts each sub-cockpit to GraphCockpit, which holds because CreateCockpit only makes
			// GraphCockpit instances.
			foreach(GraphCockpit sub in this.SubCockpits)
			{
				hw.StartTag("section", new Attr("class", "subcockpit"));
				hw.WriteTag("h1", sub.Title);
				hw.StartTag("div", new Attr("class", "ccontent"));
				sub.RenderControls(cockpitView, hw);
				// The first EndTag closes the ccontent div and the second closes the section,
				// matching the two StartTag calls.
				hw.EndTag();
				hw.EndTag();
			}
		}

		public static GraphCockpit GetCockpit(IGraph graph)
		{
			// Reuses a cockpit already found under EXT_ID; otherwise it builds a new root cockpit
			// titled "Root".
			GraphCockpit cockpit = (GraphCockpit)TryGetCockpit(graph, GraphCockpit.EXT_ID);
			if (cockpit == null)
				cockpit = new GraphCockpit(graph) { Title = "Root" };

			return cockpit;
		}
	}

	internal class HtmlWriter
	{
		public string IndentChars { get; set; }
		public TextWriter Writer { get; private set; }

		/// <summary>
		/// Its depth sets the indentation: inside a section and a div, each new tag is preceded by
		/// two copies of IndentChars.
		/// </summary>
		private Stack<string> hierarchy = new Stack<string>();

		public HtmlWriter(TextWriter writer)
		{
			this.Writer = writer;
			this.IndentChars = "\t";
		}

		private void WriteIndentation()
		{
			for (int i = 0; i < hierarchy.Count; i++)
				Writer.Write(this.IndentChars);
		}

		public void StartTag(string name, params Attr[] attributes)
		{
			this.WriteIndentation();
			Writer.Write('<');
			Writer.Write(name);
			foreach (Attr attr in attributes)
			{
				Writer.Write(' ');
				Writer.Write(attr);
			}
			Writer.Write('>');
			Writer.Write('\n');
			hierarchy.Push(name);
		}

		public void EndTag()
		{
			// Pop throws InvalidOperationException when no tag is open.
			string name = hierarchy.Pop();
			this.WriteIndentation();
			Writer.Write("</");
			Writer.Write(name);
			Writer.Write('>');
			Writer.Write('\n');
		}

		public void EndAll()
		{
			while (hierarchy.Count > 0)
				this.EndTag();
		}

		public void WriteTag(string name, params Attr[] attributes)
		{
			this.WriteIndentation();
			Writer.Write('<');
			Writer.Write(name);
			foreach (Attr attr in attributes)
			{
				Writer.Write(' ');
				Writer.Write(attr);
			}
			Writer.Write(" />");
			Writer.Write('\n');
		}

		public void WriteTag(string name, string value, params Attr[] attributes)
		{
			this.WriteIndentation();
			Writer.Write('<');
			Writer.Write(name);
			foreach (Attr attr in attributes)
			{
				Writer.Write(' ');
				Writer.Write(attr);
			}
			Writer.Write('>');
			// Only the text content is escaped; the tag name is written as given.
			this.Write(value);
			Writer.Write("</");
			Writer.Write(name);
			Writer.Write('>');
			Writer.Write('\n');
		}

		public void WriteBreak()
		{
			Writer.Write("<br />\n");
		}

		public void Write(string text)
		{
			Writer.Write(Escape(text));
		}

		public static string Escape(string text)
		{
			// Replaces only the less-than, greater-than and double-quote characters with entities;
			// a null text throws.
			return (text
				.Replace("<", "&lt;")
				.Replace(">", "&gt;")
				.Replace("\"", "&quot;")
			);
		}
	}

	internal class Attr
	{
		public string Name { get; set; }
		public string Value { get; set; }

		public Attr(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		public override string ToString()
		{
			// A null value is written as an empty string; the name is not escaped.
			return Name + "=\"" + HtmlWriter.Escape(Value ?? "") + "\"";
		}
	}
}
