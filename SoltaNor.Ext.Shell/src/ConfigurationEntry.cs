/*
 * Exposes one named public property of an IConfiguration object for reading, writing and
 * inspection by reflection. The PropertyInfo is looked up once in the constructor, against the
 * configuration's runtime type, and every accessor reuses it.
 */
using System;
using System.Reflection;
using SoltaNor.Core;

namespace SoltaNor.Ext.Shell
{
    public class ConfigurationEntry
    {
        private readonly PropertyInfo property;

        public IConfiguration Configuration { get; private set; }

        public String Name { get; private set; }
        
        public ConfigurationEntry(IConfiguration configuration, String name)
        {
            Configuration = configuration;
            Name = name;
            // GetProperty returns null when the runtime type has no public property of this name,
            // and then every accessor below throws NullReferenceException.
            property = configuration.GetType().GetProperty(name);
        }

        public Object Value
        {
            get
            {
                return property.GetValue(Configuration, new Object[] {});
            }
            set
            {
                property.SetValue(Configuration, value, new Object[] {});
            }
        }

        public Type ValueType
        {
            get
            {
                return property.PropertyType;
            }
        }

        public Boolean IsWriteable
        {
            get { return property.CanWrite; }
        }
    }
}
