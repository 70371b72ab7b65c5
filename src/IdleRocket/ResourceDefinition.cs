/*
 * Plain data record of display strings for one resource.
 */
namespace IdleRocket
{
    public class ResourceDefinition
    {
        public string Icon;
        public string Color;
        public string Title;
        public string Description;
    }
}
