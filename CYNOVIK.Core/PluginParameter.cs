/*
 * Base for plugin parameter classes. ConvertParameterToXml serializes a parameter object with
 * XmlSerializer into an XElement, and ConvertXmlToParameter reads such XML back into a new object
 * and copies its values onto an existing instance.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace CYNOVIK.Core
{
    /// <summary>
    /// This is a class specifies the plugin parameters
    /// </summary>
    public abstract class PluginParameter
    {
        public static XElement ConvertParameterToXml(PluginParameter parameters)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (TextWriter writer = new StreamWriter(memoryStream))
                {
                    // The serializer uses the runtime type, so the properties of the concrete
                    // subclass are included.
                    XmlSerializer parameterSerializer = new XmlSerializer(parameters.GetType());
                    parameterSerializer.Serialize(writer, parameters);
                    return XElement.Parse(Encoding.ASCII.GetString(memoryStream.ToArray()));
                }
            }
        }

        public static void ConvertXmlToParameter(XElement parametersInXml, PluginParameter parameters)
        {
            // A null target throws before any XML is read.
            if (parameters == null) { throw new Exception("input parameter is null"); }
            XmlSerializer parameterSerializer = new XmlSerializer(parameters.GetType());
            // The XML must match the target's runtime type, or Deserialize throws.
            PluginParameter newParameter = (PluginParameter)parameterSerializer.Deserialize(parametersInXml.CreateReader());
            PropertyInfo[] parameterProperties = parameters.GetType().GetProperties();
            foreach (PropertyInfo item in parameterProperties)
            {
                // Copies every public property by name onto the given instance, so references to
                // it see the new values. Each of those properties needs a public setter.
                item.SetValue(parameters, newParameter.GetType().GetProperty(item.Name).GetValue(newParameter));
            }
        }
    }
}
