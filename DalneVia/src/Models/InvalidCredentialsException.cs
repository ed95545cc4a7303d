/*
 * Exception for rejected credentials, with the three standard constructors: none, a message, or a
 * message plus an inner exception.
 */
using System;

namespace DalneVia.Models
{
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException()
        {
        }

        public InvalidCredentialsException(string message)
            : base(message)
        {
        }

        public InvalidCredentialsException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
