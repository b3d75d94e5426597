/*
 * Toggle button variant carrying the same four dependency properties as VectorButton for templates
 * to bind to: a Geometry, hover and press brushes, and an inner margin. The class has no behaviour
 * of its own.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Velvotro.Controls
{
    public class VectorToggleButton : ToggleButton
    {
        /// <summary>
        /// The owner type passed here is ToggleButton, not this class, so ToggleButton is the type
        /// reported as the property's owner.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Geometry), typeof(ToggleButton), new FrameworkPropertyMetadata(default(Geometry)));

        public Geometry Data
        {
            get
            {
                // The getter casts the stored object; with no value set, it returns the null
                // default.
                return (Geometry)GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }

		public static readonly DependencyProperty HoverBrushProperty =
			DependencyProperty.Register(
				"HoverBrush",
				typeof(Brush),
				typeof(ToggleButton),
				new PropertyMetadata(default(Brush)));

		/// <summary>
		/// These attributes only describe the property to designers and localization tools.
		/// </summary>
		[Bindable(true)]
		[Category("Parameter")]
		[Localizability(LocalizationCategory.NeverLocalize)]
		public Brush HoverBrush
		{
			get
			{
				return (Brush)GetValue(HoverBrushProperty);
			}
			set
			{
				SetValue(HoverBrushProperty, value);
			}
		}

        public static readonly DependencyProperty PressBrushProperty =
            DependencyProperty.Register(
                "PressBrush",
                typeof(Brush),
                typeof(ToggleButton),
                new PropertyMetadata(default(Brush)));

        [Bindable(true)]
        [Category("Parameter")]
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Brush PressBrush
        {
            get
            {
                return (Brush)GetValue(PressBrushProperty);
            }
            set
            {
                SetValue(PressBrushProperty, value);
            }
        }

        /// <summary>
        /// The default is a zero Thickness. The metadata has no options, so a change triggers no
        /// layout pass by itself.
        /// </summary>
        public static readonly DependencyProperty InnerMarginProperty =
            DependencyProperty.Register(
                "InnerMargin",
                typeof(Thickness),
                typeof(ToggleButton),
                new FrameworkPropertyMetadata(default(Thickness)));

        public Thickness InnerMargin
        {
            get
            {
                // Bindings bypass this wrapper and work with InnerMarginProperty directly.
                return (Thickness)GetValue(InnerMarginProperty);
            }
            set
            {
                SetValue(InnerMarginProperty, value);
            }
        }
    }
}
