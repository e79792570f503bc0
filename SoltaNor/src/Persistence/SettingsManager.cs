/*
 * Keeps named groups of properties in memory and saves or loads each group as one XML file in a
 * settings directory. A group must be registered before use; writers, readers and storages then
 * work directly on that group's dictionary. WriteAllGroups and ReadAllGroups move every group to
 * or from disk, and both do nothing when the settings path was null.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using SoltaNor.Properties;

namespace SoltaNor.Persistence
{
	public class SettingsManager
	{
		private const string SETTINGS_FILE_SUFFIX = ".settings.xml";

		private readonly DirectoryInfo settingsDir;

		/// <summary>
		/// Maps each group name to its property map, which the writers, readers and storages handed
		/// out share by reference.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string,PropertyWrapper>> groups =
			new Dictionary<string, Dictionary<string,PropertyWrapper>>();

		public SettingsManager(string settingsPath)
		{
			if(settingsPath!=null)
			{
				settingsDir = new DirectoryInfo(settingsPath);
			}
		}

		public void RegisterGroup(string name)
		{
			if(groups.ContainsKey(name))
			{
				throw new InvalidOperationException(Resources.SettingsManager_GroupNameAllreadyExists);
			}
			groups.Add(name, new Dictionary<string,PropertyWrapper>());
		}

		public bool ContainsGroup(string name)
		{
			return groups.ContainsKey(name);
		}

		public IPropertyWriter GetWriter(string groupName)
		{
			// A group name that was never registered makes the dictionary lookup throw.
			var props = groups[groupName];
			// A writer starts from an empty group, so any property not written again is gone at
			// the next save.
			props.Clear();
			return new XmlPropertyWriter(props);
		}

		public IPropertyReader GetReader(string groupName)
		{
			return new XmlPropertyReader(groups[groupName]);
		}

		public IPropertyStorage GetStorage(string groupName)
		{
			return new XmlPropertyStorage(groups[groupName]);
		}

		public void WriteAllGroups()
		{
			if(settingsDir==null) return;
			foreach(var group in groups)
			{
				WriteSettingFile(group.Key, group.Value);
			}
		}

		private void WriteSettingFile(string name, IDictionary<string,PropertyWrapper> props)
		{
			// For example, a group named "graph" is saved as graph.settings.xml.
			string filename = Path.Combine(settingsDir.FullName, name+SETTINGS_FILE_SUFFIX);
			
			var ws = new XmlWriterSettings() { IndentChars="  ", Indent=true };

			XmlWriter xml = XmlWriter.Create(filename, ws);
			Xml.StartEl(xml, "settingsGroup");
			Xml.Attr(xml, "name", name);
			Xml.StartEl(xml, "properties");

			var writer = new XmlPropertyWriter(props);
			writer.WriteToXml(xml);

			Xml.EndEl(xml);
			Xml.EndEl(xml);
			xml.Close();
		}

		public void ReadAllGroups()
		{
			if(settingsDir==null) return;
			foreach(var group in groups)
			{
				ReadSettingFile(group.Key, group.Value);
			}
		}

		private void ReadSettingFile(string name, IDictionary<string,PropertyWrapper> props)
		{
			string filename = Path.Combine(settingsDir.FullName, name+SETTINGS_FILE_SUFFIX);
			// If the file is missing, the group keeps its current values.
			if(!File.Exists(filename)) return;

			XmlDocument xml = new XmlDocument();
			using(XmlReader r = XmlReader.Create(filename))
			{
				xml.Load(r);
			}

			var reader = new XmlPropertyReader(props);
			reader.ReadFromXml(Xml.SelectElement(xml, "//dn:settingsGroup/dn:properties"));
		}
	}
}
