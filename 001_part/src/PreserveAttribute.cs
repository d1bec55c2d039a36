#pragma warning disable CS1591 // Disables warnings for missing XML comments in the following code.

using System;

/// Preserve tells the Unity engine that this script has specific defintions which should be compiled into the dll
class PreserveAttribute : Attribute
{
    /// <summary>
    /// Parameterless constructor lets the attribute be applied bare, as [Preserve].
    /// </summary>
    public PreserveAttribute()
    {
    }
}
