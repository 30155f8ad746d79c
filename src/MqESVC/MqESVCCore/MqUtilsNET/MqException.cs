/*
 * The program's own exception type, plus a helper that wraps other exceptions.
 */
using System;

namespace MqUtilsNET
{
    public class MqException : Exception
    {
        public MqException(string message, Exception inner) : base(message, inner)
        {
        }

        public static MqException Wrap(Exception ex)
        {
            // An MqException passes through unchanged, so wrapping twice never nests; any other
            // exception keeps its message and becomes the inner one.
            MqException mqException = ex as MqException;
            if (mqException != null)
                return mqException;
            return new MqException(ex.Message, ex);
        }
    }
}
