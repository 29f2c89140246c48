namespace XpressConfig.Models
{
    /// <summary>
    /// One Command entry of a template section: its Name element and its type attribute.
    /// A struct, so that every entry TemplateSettingsData adds is a copy of the reused value.
    /// </summary>
    public struct CommandData
    {
        public string Name;
        public string Type;
    }
}
