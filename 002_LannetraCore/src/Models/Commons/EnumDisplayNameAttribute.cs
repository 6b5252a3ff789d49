/*
 * Attaches a display name to a target. The constructor takes no arguments, so the name is set
 * through the DisplayName property.
 */
using System;

namespace Lannetra.Core.Models.Commons
{
    public class EnumDisplayNameAttribute : Attribute
    {
        private string _displayName;
        public string DisplayName { get => _displayName; set => _displayName = value; }

        public EnumDisplayNameAttribute()
        {

        }
    }
}
