using System;

namespace SolriVo.Core.Services.EspritApiFactory.EspritApi.Types 
{
    /// <summary>
    /// Exceptions containing errors occourring in the SolriVo.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class GarvodorException : Exception
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="GarvodorException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public GarvodorException(string message) : base(message) {
        }
    }
}
