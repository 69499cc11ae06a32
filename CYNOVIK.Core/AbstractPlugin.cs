using System.Collections.Generic;
using System.Windows;

namespace CYNOVIK.Core
{
    /// <summary>
    /// This is a class for all plugins
    /// </summary>
    public abstract class AbstractPlugin
    {
        //plugin name
        public string Name { get; set; }

        //plugin developer
        public string Developer { get; set; }

        // user group
        public Group UserGroup { get; set; }

        /// <summary>
        /// Serialized into every tag that AddData creates, so it must be set first, and its runtime
        /// type must be serializable by XmlSerializer.
        /// </summary>
        public PluginParameter Parameters { get; set; }

        public List<Tag> OutputTags { get; set; }

        // view UI
        protected UIElement _view;
        public UIElement UIElement
        {
            get { return _view; }
        }

        /// <summary>
        /// The process method
        /// </summary>
        /// <param name="well"></param>
        public abstract void Process(Well well);

        /// <summary>
        /// Plate-level hook with an empty default, so subclasses need not override it.
        /// </summary>
        public virtual void Postprocess(Plate plate) { }

        /// <summary>
        /// Add a single result data to image
        /// </summary>
        public void AddData(Image2D image, string name, double value)
        {
            // Each overload marks the tag as computed, not manual input, and stamps it with this
            // plugin's Name, UserGroup and a fresh XML copy of Parameters.
            image.Tags.Add(new Tag() { Name = name, Value = value, Group = UserGroup, IsManualInput = false, Plugin = Name, ParsedParameters = PluginParameter.ConvertParameterToXml(Parameters) });
        }

        /// <summary>
        /// Add a single result data to field
        /// </summary>
        public void AddData(WellSample sample, string name, double value)
        {
            // Sample tags are added with the name as a key, unlike the list-style Add used for
            // images, wells and plates.
            sample.Tags.Add(name, new Tag() { Name = name, Value = value, Group = UserGroup, IsManualInput = false, Plugin = Name, ParsedParameters = PluginParameter.ConvertParameterToXml(Parameters) });
        }

        /// <summary>
        /// Add a single result data to well
        /// </summary>
        public void AddData(Well well, string name, double value)
        {
            well.Tags.Add(new Tag() { Name = name, Value = value, Group = UserGroup, IsManualInput = false, Plugin = Name, ParsedParameters = PluginParameter.ConvertParameterToXml(Parameters) });
        }

        /// <summary>
        /// Add a single result data to plate
        /// </summary>
        public void AddData(Plate plate, string name, double value)
        {
            plate.Tags.Add(new Tag() { Name = name, Value = value, Group = UserGroup, IsManualInput = false, Plugin = Name, ParsedParameters = PluginParameter.ConvertParameterToXml(Parameters) });
        }
    }
}
