/*
 * Reads a named setting from the census document given to the constructor and returns the setting
 * element's value attribute as text.
 */
using System.Xml;

using MqUtilsNET;

namespace MqCenCore
{
    public class ConfigurationItemManager
    {
        public enum Setting { EvaluatorFrequency }

        private XmlDocument census;

        public ConfigurationItemManager(XmlDocument census)
        {
            this.census = census;
        }

        public object GetSettingValue(Setting setting)
        {
            // The enum name is the lookup key, so EvaluatorFrequency matches <setting
            // name='EvaluatorFrequency' value='2'/> and yields the string "2".
            XmlElement element = (XmlElement)census.SelectSingleNode("/census/setting[@name='" + setting + "']");
            if (element == null)
                throw new MqException("No setting " + setting + " in the census file", null);
            return element.GetAttribute("value");
        }
    }
}
