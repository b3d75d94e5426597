namespace Elrevo.Settings
{
    using Velvotro.Core;

    /// <summary>
    /// Window bounds as whole numbers. Any fractional part of the window's double values is lost
    /// when it is stored here.
    /// </summary>
    public class LocationSettings : SettingsBase
    {
        #region Props

        /// <summary>
        /// value of <see cref="System.Windows.Window.Width"/>.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// value of <see cref="System.Windows.Window.Height"/>
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// value of <see cref="System.Windows.Window.Left"/>
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// value of <see cref="System.Windows.Window.Top"/>
        /// </summary>
        public int Top { get; set; }

        public bool IsInitialized { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets nothing, so every bound stays 0 and IsInitialized stays false.
        /// </summary>
        public override void SetDefaults()
        {
        }

        #endregion
    }
}
