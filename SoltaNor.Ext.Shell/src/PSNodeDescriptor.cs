/*
 * Immutable holder that pairs a node's name and identifier with a PSNodeTyp value; the constructor
 * sets all three once.
 */
namespace SoltaNor.Ext.Shell
{
    public class PSNodeDescriptor
    {
        public string Name { get; private set; }
        public string Identifier { get; private set; }
        public PSNodeTyp Typ { get; private set; }

        public PSNodeDescriptor(string name, string identifier, PSNodeTyp typ)
        {
            Name = name;
            Identifier = identifier;
            Typ = typ;
        }
    }
}
