using System.Windows.Controls;

namespace Thorlabs.Device.Plugin.ClassesShared
{
    /// <summary>
    /// Group box whose Header may hold a button next to its title; a string Header shows as plain text.
    /// </summary>
    public class ButtonHeaderGroupBox : GroupBox
    {
    }
}
