// Stand-in for the Visual Studio designer extensibility library (Microsoft.Windows.Design):
// only the members that DevComponents.WPF.Controls.VisualStudio.Design calls.
using System;

namespace Microsoft.Windows.Design
{
    /// <summary>
    /// Tells the designer whether a type is listed in its toolbox.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ToolboxBrowsableAttribute : Attribute
    {
        public ToolboxBrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; private set; }
    }
}
