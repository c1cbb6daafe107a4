/*
 * Exception type of the program; the public constructors pass through to Exception, and
 * CamImageModel throws it for unknown setting IDs.
 */
using System;
using System.Runtime.Serialization;

namespace obdaTix
{
    public class DorlaDorException : Exception
    {
        public DorlaDorException() : base() {}

        public DorlaDorException(string mess) : base(mess) {}

        public DorlaDorException(string message, Exception inner) :
                         base(message, inner)
        { }

        protected DorlaDorException(SerializationInfo info, StreamingContext context)
        {

        }

    }
}
