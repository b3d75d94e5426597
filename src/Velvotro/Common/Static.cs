using System.Runtime.CompilerServices;
using System.Windows.Media;
using Velvotro.Core.Enums;

namespace Velvotro.Common
{
    /// <summary>
    /// Текущие статические настройки
    /// </summary>
    public static class Static
    {
        /// <summary>
        /// A backing field so that every colour change also refreshes CurrentColorHtml.
        /// </summary>
        private static Color _CurrentColor;

        /// <summary>
        /// Текущая платформа
        /// </summary>
        public static PlatformType CurrentPlatform { get; set; }

        /// <summary>
        /// Текущий размер
        /// </summary>
        public static int CurrentSize { get; set; }

        /// <summary>
        /// Текущий цвет
        /// </summary>
        public static Color CurrentColor
        {
            get { return _CurrentColor; }
            set
            {
                _CurrentColor = value;
                // Alpha is dropped. For example, A=128, R=255, G=0, B=16 gives "#FF0010".
                CurrentColorHtml = $"#{value.R:X2}{value.G:X2}{value.B:X2}";
            }
        }
        /// <summary>
        /// Null until CurrentColor is first assigned; RecolorSVG needs it set.
        /// </summary>
        public static string CurrentColorHtml { get; private set; }

        /// <summary>
        /// Текущий размер - пользовательский?
        /// </summary>
        public static bool CurrentSizeIsCustom { get; set; }

        /// <summary>
        /// Текущая категория
        /// </summary>
        public static string CurrentCategory { get; set; }
        /// <summary>
        /// Текущий тип формата
        /// </summary>
        public static FormatType CurrentFormat { get; set; }
    }
}
