using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace DevComponents.WPF.Controls
{
    internal static class Extensions
    {
        internal static void DebugOutput(this Exception ex)
        {
#if DEBUG
            System.Diagnostics.Debugger.Break();        
#endif
        }
        internal static void Trace(this string message)
        {
        }
    }
}
