using System;

namespace mcms
{
    /// <summary>
    /// A WindowsApiException is thrown when there is a known problem with the windows API,
    /// and additional information is known to be available using that API.
    /// </summary>
    public class WindowsApiException : ApplicationException
    {
        /// <summary>
        /// The type of this exception. This can be used by a catch block to intelligently handle different types of exception
        /// </summary>
        private ExceptionType m_exceptionType;

        /// <summary>
        /// Constructor. Default empty exception
        /// </summary>
        public WindowsApiException() { }

        /// <summary>
        /// An exception with just a message, and default type
        /// </summary>
        /// <param name="p_message">The message</param>
        public WindowsApiException(string p_message) : base(p_message) { }

        /// <summary>
        /// Create an exception based on another exception
        /// </summary>
        /// <param name="p_message">The exception message</param>
        /// <param name="p_inner">The innder application exception.</param>
        public WindowsApiException(string p_message, ApplicationException p_inner) : base(p_message, p_inner) { }

        /// <summary>
        /// A custom exception.
        /// </summary>
        /// <param name="p_message">The message for the exception</param>
        /// <param name="p_type">The type of this exception.</param>
        public WindowsApiException(string p_message, ExceptionType p_type) : base(p_message) { m_exceptionType = p_type; }

        /// <summary>
        /// Get the type of exception that occured.
        /// </summary>
        public ExceptionType TypeOfException { get { return m_exceptionType; } }

        /// <summary>
        /// Enum defining the different types of exception.
        /// </summary>
        public enum ExceptionType
        {
            /// <summary>
            /// ConfigurationError is first, so it has the value zero and is the default for an
            /// unset field. The constructors that take no type leave m_exceptionType unset, so
            /// TypeOfException reports ConfigurationError for those exceptions too. Catch blocks
            /// therefore cannot tell a real configuration error from an untyped one. Adding a new
            /// member in front of ConfigurationError, or reordering the list, changes what those
            /// untyped exceptions report.
            /// </summary>
            ConfigurationError, InvalidArgument, SecurityError, XMLDeserialisation, NotConnected, AlreadyConnected, HttpError, RC_INVPARAM
        }
    }
}
