/*
 * Marks a class as a plugin with a display name and description. Enable starts as true; setting it
 * to false makes PluginScanner skip the class.
 */
using System;


namespace BELNEZA.Plugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginTypeAttribute : System.Attribute, IEnabled
    {
        public bool Enable { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public PluginTypeAttribute()
        {
            this.Enable = true;
        }
    }
}
