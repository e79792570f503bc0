using System;
using System.ComponentModel;

using SoltaNor.Core;
using SoltaNor.Service.Properties;

namespace SoltaNor.Service
{
	/// <summary>
	/// Transfers the values given on the command line with -in to the graph.
	/// </summary>
	internal partial class ConsoleCore
	{
		/// <summary>
		/// Gives each -in value to the super in-port of the graph whose super name is the given
		/// name, converted to the port's data type. A value that cannot be given is reported.
		/// </summary>
		private void TransferSuperInput()
		{
			foreach (var input in this.ss.SuperInputs)
			{
				bool found = false;
				foreach (InPort port in this.graph.SuperInPorts)
				{
					if (!input.Key.Equals(port.SuperName))
						continue;
					found = true;
					try
					{
						port.UpdateToken(new Token(ConvertSuperInput(port, input.Value)));
					}
					catch (Exception e)
					{
						CON.ERRL(Resources.ConsoleCore_TransferSuperInput_TransferError);
						CON.ERRL("\t" + input.Key + " = " + input.Value);
						CON.ERRL("\t" + e.Message);
					}
				}
				if (!found)
				{
					CON.ERRL(Resources.ConsoleCore_TransferSuperInput_TransferError);
					CON.ERRL("\t" + input.Key + " = " + input.Value);
				}
			}
		}

		/// <summary>
		/// Converts the command line text to the first data type the port supports; an untyped
		/// port and a port that takes strings get the text itself.
		/// </summary>
		private static object ConvertSuperInput(InPort port, string text)
		{
			Type[] types = port.SupportedTypes;
			if (types.Length == 0 || types[0].IsAssignableFrom(typeof(string)))
				return text;
			return TypeDescriptor.GetConverter(types[0]).ConvertFromInvariantString(text);
		}
	}
}
