/*
 * Event data holding a single module short name, set once at construction and read-only
 * afterwards.
 */
using System;

namespace LorviVio.ContentLoader
{
    public class ModuleLoadEventArgs : EventArgs
    {
        public readonly string ShortName;

        public ModuleLoadEventArgs(string cmShortName)
        {
            ShortName = cmShortName;
        }
    }
}
