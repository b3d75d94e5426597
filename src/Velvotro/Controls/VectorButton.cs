/*
 * Button that carries four extra dependency properties for styles and templates to bind to: a
 * Geometry, hover and press brushes, and an inner margin. Nothing here reads them or reacts to
 * their changes. Each wrapper just forwards to GetValue or SetValue.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Velvotro.Controls
{
    public class VectorButton : Button
    {
        /// <summary>
        /// Registered with VectorButton as owner and a null default. The metadata sets no options,
        /// so a change does not by itself invalidate measure or render.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(Geometry), typeof(VectorButton), new FrameworkPropertyMetadata(default(Geometry)));

        public Geometry Data
        {
            get
            {
                // WPF bindings and XAML set the dependency property directly and bypass this
                // wrapper, so logic added here would not run for them.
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
				typeof(VectorButton),
				new PropertyMetadata(default(Brush)));

		/// <summary>
		/// Bindable, Category and Localizability only inform designers and localization tools.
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
                typeof(VectorButton),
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
        /// The default Thickness is zero on every side.
        /// </summary>
        public static readonly DependencyProperty InnerMarginProperty =
            DependencyProperty.Register(
                "InnerMargin",
                typeof(Thickness),
                typeof(VectorButton),
                new FrameworkPropertyMetadata(default(Thickness)));

        public Thickness InnerMargin
        {
            get { return (Thickness)GetValue(InnerMarginProperty); }
            set { SetValue(InnerMarginProperty, value); }
        }

    }
}
