/*
 * Signals dropped text that lacks exactly two lines or the expected first line.
 */
using System;

namespace SoltaNor.Ext.Visual {
	public class DragAndDropDataParseException : Exception {
		public DragAndDropDataParseException(string message)
			: base(message) {
		}
	}
}
