// Stand-in for the Xceed Extended WPF Toolkit's ColorPicker (not served here): a drop-down of the named
// colours with the selected one in SelectedColor.
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Lets the user pick one of the named colours. Each item shows a swatch and the colour's name.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public ColorPicker()
        {
            foreach (PropertyInfo p in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
                Items.Add(CreateItem((Color)p.GetValue(null), p.Name));
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectedColor = (SelectedItem as ComboBoxItem)?.Tag as Color?;
        }

        /// <summary>
        /// Selects the item of the colour; a colour with no item gets one named by its #AARRGGBB code.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? color = (Color?)e.NewValue;
            if (color == null)
            {
                picker.SelectedIndex = -1;
                return;
            }
            ComboBoxItem item = picker.Items.Cast<ComboBoxItem>().FirstOrDefault(i => (Color)i.Tag == color.Value);
            if (item == null)
            {
                item = CreateItem(color.Value, color.Value.ToString());
                picker.Items.Add(item);
            }
            picker.SelectedItem = item;
        }

        private static ComboBoxItem CreateItem(Color color, string name)
        {
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new Rectangle { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0), Fill = new SolidColorBrush(color), Stroke = Brushes.Gray });
            content.Children.Add(new TextBlock { Text = name });
            return new ComboBoxItem { Content = content, Tag = color };
        }
    }
}
