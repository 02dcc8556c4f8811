/*
 * Exception type that only carries a message, which it passes to Exception.
 */
using System;

namespace HTTPS
{
    public class HTTPException : Exception
    {
        public HTTPException( string message ) : base( message )
        {
        }
    }
}
