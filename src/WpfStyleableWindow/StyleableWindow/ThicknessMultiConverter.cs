/*
 * Builds one Thickness from four multi-bound values, and splits a Thickness back into the same
 * left, top, right, bottom order.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WpfStyleableWindow.StyleableWindow
{
    class ThicknessMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// values needs at least four entries in left, top, right, bottom order. Extra entries are
        /// ignored, and fewer throw an index exception.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //マルチバインドを受け取りThicknessを作って返す
            double left = System.Convert.ToDouble(values[0]);
            double top = System.Convert.ToDouble(values[1]);
            double right = System.Convert.ToDouble(values[2]);
            double bottom = System.Convert.ToDouble(values[3]);
            return new Thickness(left, top, right, bottom);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if value is not a Thickness.
            Thickness thickness = (Thickness)value;
            return new object[] { thickness.Left, thickness.Top, thickness.Right, thickness.Bottom };
        }
    }
}
