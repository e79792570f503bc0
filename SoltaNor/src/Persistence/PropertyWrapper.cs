/*
 * Holds a property name and string value plus an xml flag in readonly fields set once by the
 * constructor.
 */
namespace SoltaNor.Persistence {
    public struct PropertyWrapper {
        public readonly string name;
        public readonly string value;
        public readonly bool xml;

        public PropertyWrapper(string name, string value, bool xml) {
            this.name = name;
            this.value = value;
            this.xml = xml;
        }
    }
}
