/*
 * Exception type for harvester failures. Each constructor passes straight through to Exception,
 * and the last one lets the [Serializable] type be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace VellaTia.Harvesters
{
    [Serializable]
    public class HarvesterException : Exception
    {
        public HarvesterException() { }

        public HarvesterException(string message) : base(message) { }
        
        public HarvesterException(string message, Exception innerException) : base(message, innerException) { }
        
        public HarvesterException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
