using System;

namespace Integration.ConciliacaoBancaria.Core
{
    ///<summary>
    /// Custom exception thrown when an error occurs when parsing OFX documents
    /// </summary>    
    internal class ConciliacaoBancariaException : Exception
    {
        /// <summary>
        /// The message is passed through unchanged and no inner exception is kept.
        /// </summary>
        public ConciliacaoBancariaException(string message) : base(message)
        {
        }
    }
}
