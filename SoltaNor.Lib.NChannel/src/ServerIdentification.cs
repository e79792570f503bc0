/*
 * Serializable record naming a server and the directions it supports as combinable flags.
 */
using System;

namespace SoltaNor.Lib.NChannel
{
    [Flags]
    public enum ServerTyp
    {
        Unknown = 0x0,
        Receiving = 0x1,
        Transmitting = 0x2,
        /// <summary>
        /// Both bits are set here, so a check for Receiving or Transmitting alone also accepts
        /// Bidirectional.
        /// </summary>
        Bidirectional = Receiving | Transmitting,
    };

    [Serializable]
    public class ServerIdentification
    {
        public string Name { set; get; }
        public ServerTyp Typ { set; get; }

        public override string ToString()
        {
            return Name + " (" + Typ + ")";
        }
    }
}
