/*
 * Declares two attached Brush properties, HoverBackgroundBrush and HoverBorderBrush, that any
 * DependencyObject can carry. Each has static Get and Set accessors in the form XAML expects for
 * attached properties. Both default to null and have no change callback, so setting them has no
 * effect until a style or template reads them.
 */
using System.Windows;
using System.Windows.Media;

namespace EvriNia.Controls
{
	/// <summary>
	/// Contains attached properties for Button
	/// </summary>
	public class ButtonHelper
	{
		#region HoverBackgroundBrush
		/// <summary>
		/// The registered name must match the Get/Set method suffix for XAML to resolve the
		/// attached property.
		/// </summary>
		public static readonly DependencyProperty HoverBackgroundBrushProperty =
			DependencyProperty.RegisterAttached("HoverBackgroundBrush", typeof(Brush), typeof(ButtonHelper), new PropertyMetadata(null));

		public static void SetHoverBackgroundBrush(DependencyObject element, Brush value)
		{
			element.SetValue(HoverBackgroundBrushProperty, value);
		}
		public static Brush GetHoverBackgroundBrush(DependencyObject element)
		{
			return (Brush)element.GetValue(HoverBackgroundBrushProperty);
		}
		#endregion

		#region HoverBorderBrush
		public static readonly DependencyProperty HoverBorderBrushProperty =
			DependencyProperty.RegisterAttached("HoverBorderBrush", typeof(Brush), typeof(ButtonHelper), new PropertyMetadata(null));

		public static void SetHoverBorderBrush(DependencyObject element, Brush value)
		{
			element.SetValue(HoverBorderBrushProperty, value);
		}
		public static Brush GetHoverBorderBrush(DependencyObject element)
		{
			return (Brush)element.GetValue(HoverBorderBrushProperty);
		}
		#endregion
	}
}
