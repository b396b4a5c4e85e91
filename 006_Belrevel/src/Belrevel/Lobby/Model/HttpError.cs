/*
 * Holds the message, detail, exception type and stack trace text of an HTTP error.
 */
using System;

namespace Belrevel.Lobby.Model
{
    public class HttpError
    {
        public String ExceptionMessage { get; set; }
        public String ExceptionType { get; set; }
        public String Message { get; set; }
        public String MessageDetail { get; set; }
        public String StackTrace { get; set; }
    }
}
