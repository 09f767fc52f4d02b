using System;

namespace BookletCreator.BookletLib
{
    /// <summary>
    /// The error that the booklet engine raises; its message is shown to the user as it stands.
    /// </summary>
    public class BookletCreatorException : Exception
    {
        public BookletCreatorException(string message, Exception? innerException = null)
            : base(message, innerException)
        {
        }
    }
}
