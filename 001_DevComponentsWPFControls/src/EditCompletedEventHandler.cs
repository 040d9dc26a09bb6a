/*
 * Signature of handlers told that an edit has completed.
 */
namespace DevComponents.WPF.Controls
{
    public delegate void EditCompletedEventHandler(object sender, EditCompletedEventArgs e);
}
