namespace BookletCreator.BookletLib
{
    /// <summary>
    /// One input file: its path, the pages chosen from it (empty means all) and the password that
    /// opened it, kept for the run.
    /// </summary>
    public class PDFParams
    {
        public PDFParams(string path, string pagesStr, string? password)
        {
            Path     = path;
            PagesStr = pagesStr;
            Password = password;
        }

        public string  Path     { get; }
        public string  PagesStr { get; set; }
        public string? Password { get; }
    }
}
