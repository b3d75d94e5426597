// ReSharper disable UnusedAutoPropertyAccessor.Global
namespace Elrevo.Settings
{
    using System;
    using Velvotro.Core;
    using Velvotro.Core.Enums;

    /// <summary>
    /// Holds the persisted export choices. SetDefaults supplies the starting values, and
    /// SelectedFormat keeps a FormatType member name as text.
    /// </summary>
    public class ExportSettings : SettingsBase
    {
        #region Props

        public int SelectedSize { get; set; }
        public int[] CheckedSizes { get; set; }

        public string SelectedFormat { get; set; }

        public int CustomSize { get; set; }

        #endregion

        #region Methods

        public override void SetDefaults()
        {
            // One checked size by default, 50, the same as SelectedSize.
            CheckedSizes = new[] { 50 };
            SelectedSize = 50;
            SelectedFormat = FormatType.Png.ToString();
            CustomSize = 16;
        }

        public FormatType GetFormatType(string formatTypeStr)
        {
            // Throws for null or for text that does not parse as a FormatType. A value stored with
            // FormatType.ToString, as in SetDefaults, parses back to the same member.
            return (FormatType)Enum.Parse(typeof(FormatType), formatTypeStr);
        }
        #endregion
    }
}
