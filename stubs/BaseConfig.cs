// Stand-in for BaseConfig of the Lx.CSharp.Common library, which no package registry serves:
// settings given as {key, default value} rows, kept in a plain XML file, one element a key.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Lx.CSharp.Common.Config
{
    public class BaseConfig
    {
        private readonly string m_xmlPath;
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        /// <summary>
        /// The defaults stand until the file, where it exists, says otherwise.
        /// </summary>
        public BaseConfig(string xmlPath, string[,] configArray)
        {
            m_xmlPath = xmlPath;
            for (int i = 0; i < configArray.GetLength(0); i++)
            {
                m_values[configArray[i, 0]] = configArray[i, 1];
            }
            _RefreshConifgs();
        }

        public string GetValue(string key)
        {
            return m_values[key];
        }

        /// <summary>
        /// Sets the value and writes every setting to the file.
        /// </summary>
        public void SetValue(string key, string value)
        {
            m_values[key] = value;
            File.WriteAllText(m_xmlPath, new XElement("Config", m_values.Select(pair => new XElement(pair.Key, pair.Value))).ToString());
        }

        /// <summary>
        /// Reads the file again, so that an edit made elsewhere is seen.
        /// </summary>
        public void _RefreshConifgs()
        {
            if (!File.Exists(m_xmlPath))
            {
                return;
            }
            foreach (XElement element in XElement.Parse(File.ReadAllText(m_xmlPath)).Elements())
            {
                m_values[element.Name.LocalName] = element.Value;
            }
        }
    }
}
