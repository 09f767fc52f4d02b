namespace BookletCreator.LicenseLib
{
    /// <summary>
    /// The licence the program runs under; a new License is a trial until LicenseUtil reads an
    /// accepted key.
    /// </summary>
    public class License
    {
        public License()
            : this(true)
        {
        }

        internal License(bool isTrial)
        {
            IsTrial = isTrial;
        }

        public bool IsTrial { get; }
    }
}
