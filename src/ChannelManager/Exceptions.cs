using System;

namespace Torrimex.Obdatra.ChannelManager
{
    /// <summary>
    /// Exceptions thrown by the Channel Manager
    /// </summary>
    public class ChannelManagerException : System.ApplicationException
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">exception message</param>
        public ChannelManagerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">exception message</param>
        /// <param name="InnerException">inner exception</param>
        public ChannelManagerException(string message, Exception InnerException)
            : base(message, InnerException)
        {
        }
    }
}
