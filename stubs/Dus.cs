/*
 * Stands in for the maker's Ixvera.Proglibs.Dus library: the asserts that the
 * generated SWUP code calls. A failed assert or a fatal error throws an exception
 * that carries the message and the place it was raised.
 */

using System;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public static void Assert(bool condition, string message, string file, int line, string method)
        {
            if (!condition)
            {
                Fatal("Assertion failed: " + message, file, line, method);
            }
        }

        public static void Fatal(string message, string file, int line, string method)
        {
            throw new InvalidOperationException(message + " (" + method + ", " + file + ":" + line + ")");
        }

        [Obsolete("Pass the file, line and method of the caller.")]
        public static void Assert(bool condition, string message)
        {
            Assert(condition, message, null, 0, null);
        }

        [Obsolete("Pass the file, line and method of the caller.")]
        public static void Fatal(string message)
        {
            Fatal(message, null, 0, null);
        }
    }
}
