/*
 * Declares a callback type that receives an Exception, for code that reports failures by delegate.
 */
using System;

namespace de.torriren.nchannel
{
	public delegate void ExceptionHandler(Exception ex);
}
