/*
 * Guard helpers that throw when a condition or null check fails; a null message gives the
 * exception's default text.
 */
using System;

namespace alroVel
{
    public static class Preconditions
    {
        public static void CheckArgument(bool expression, string message = null)
        {
            if (!expression)
                throw message == null ? new ArgumentException() : new ArgumentException(message);
        }

        public static void CheckArgumentNotNull(object reference, string paramName = null)
        {
            if (reference == null)
                throw new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Unlike CheckArgumentNotNull, this throws NullReferenceException with message as its
        /// text.
        /// </summary>
        public static void CheckNotNull(object reference, string message = null)
        {
            if (reference == null)
                throw new NullReferenceException(message);
        }

        /// <summary>
        /// Signals a wrong object state with InvalidOperationException, as against
        /// ArgumentException for a bad argument.
        /// </summary>
        public static void CheckState(bool expression, string message = null)
        {
            if (!expression)
                throw message == null ? new InvalidOperationException() : new InvalidOperationException(message);
        }
    }
}
