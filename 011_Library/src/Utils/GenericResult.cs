/*
 * Holds a success flag and a message, with no logic or default values.
 */
#region


#endregion

namespace Library.Utils
{
    public class GenericResult
    {
        #region Public Properties

        public string Message { get; set; }

        public bool Success { get; set; }

        #endregion Public Properties
    }
}
