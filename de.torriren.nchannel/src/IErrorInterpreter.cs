/*
 * Maps IOExceptions from sending or from receiving to an ErrorInterpretation, with one method per
 * direction.
 */
using System.Net.Sockets;
using System.IO;

namespace de.torriren.nchannel
{
	public interface IErrorInterpreter
	{
		ErrorInterpretation InterpretTransmissionError(IOException ex);
		
		ErrorInterpretation InterpretReceptionError(IOException ex);
	}
}
