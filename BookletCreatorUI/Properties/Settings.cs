/*
 * Keeps the main window's options per user through ApplicationSettingsBase. Each property reads
 * and writes the base indexer under its own name, and when nothing is saved the attribute's string
 * default is converted to the property's type. Each getter's cast unboxes, so the stored value
 * must have exactly the declared type.
 */
using System.Configuration;

namespace BookletCreator.Properties
{
    /// <summary>
    /// The main window's options, kept per user by Save(). A first start has no saved window
    /// position (NaN), no saved paper size (width 0) and empty texts.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance; Synchronized marks it for synchronized access and returns the same
        /// object, so the cast back to Settings succeeds.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The nameof key must equal the property name, because the settings base finds each
        /// setting by its property name; a different key would not be found.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("NaN")]
        public double WindowLeft
        {
            get { return (double)this[nameof(WindowLeft)]; }
            set { this[nameof(WindowLeft)] = value; }
        }

        /// <summary>
        /// Read together with WindowLeft; both stay NaN until a position is saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("NaN")]
        public double WindowTop
        {
            get { return (double)this[nameof(WindowTop)]; }
            set { this[nameof(WindowTop)] = value; }
        }

        /// <summary>
        /// Stored as the text typed, not as a number, so the empty default is what a first start
        /// reads.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PagesPerBooklet
        {
            get { return (string)this[nameof(PagesPerBooklet)]; }
            set { this[nameof(PagesPerBooklet)] = value; }
        }

        /// <summary>
        /// The string "False" converts to bool false; every flag below starts the same way.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool LastPageBackCover
        {
            get { return (bool)this[nameof(LastPageBackCover)]; }
            set { this[nameof(LastPageBackCover)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FlipBacksUpsideDown
        {
            get { return (bool)this[nameof(FlipBacksUpsideDown)]; }
            set { this[nameof(FlipBacksUpsideDown)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RTLLanguage
        {
            get { return (bool)this[nameof(RTLLanguage)]; }
            set { this[nameof(RTLLanguage)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RotateLandscape
        {
            get { return (bool)this[nameof(RotateLandscape)]; }
            set { this[nameof(RotateLandscape)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RotateClockwise
        {
            get { return (bool)this[nameof(RotateClockwise)]; }
            set { this[nameof(RotateClockwise)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool SeparateFiles
        {
            get { return (bool)this[nameof(SeparateFiles)]; }
            set { this[nameof(SeparateFiles)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AddPageNumbers
        {
            get { return (bool)this[nameof(AddPageNumbers)]; }
            set { this[nameof(AddPageNumbers)] = value; }
        }

        /// <summary>
        /// NumberingFrom, NumberingTo and NumberingStart are texts here, while BookletParameters
        /// holds the same options as int.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string NumberingFrom
        {
            get { return (string)this[nameof(NumberingFrom)]; }
            set { this[nameof(NumberingFrom)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NumberingTo
        {
            get { return (string)this[nameof(NumberingTo)]; }
            set { this[nameof(NumberingTo)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NumberingStart
        {
            get { return (string)this[nameof(NumberingStart)]; }
            set { this[nameof(NumberingStart)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AutoPaperSize
        {
            get { return (bool)this[nameof(AutoPaperSize)]; }
            set { this[nameof(AutoPaperSize)] = value; }
        }

        /// <summary>
        /// With PaperSizeH, PaperSizeIsMetric and PaperSizeName, this holds the parts of a
        /// PaperInfo: size, metric flag and name.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public float PaperSizeW
        {
            get { return (float)this[nameof(PaperSizeW)]; }
            set { this[nameof(PaperSizeW)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public float PaperSizeH
        {
            get { return (float)this[nameof(PaperSizeH)]; }
            set { this[nameof(PaperSizeH)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool PaperSizeIsMetric
        {
            get { return (bool)this[nameof(PaperSizeIsMetric)]; }
            set { this[nameof(PaperSizeIsMetric)] = value; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PaperSizeName
        {
            get { return (string)this[nameof(PaperSizeName)]; }
            set { this[nameof(PaperSizeName)] = value; }
        }
    }
}
