using System;
using PrireTia.Common;

namespace PrireTia
{

    /// <summary>
    /// Outcome of initialisation. WarningCode accumulates flags, so several warnings can be set at
    /// once.
    /// </summary>
    public class PrireTiaInitResult
    {
        /// <summary>
        /// If true everything went as planned, no errors
        /// </summary>
        public bool OK { get; set; }
        /// <summary>
        /// Contains the error message, if any. This is the overall description of the problem(s)
        /// </summary>
        public string Message { get; set; }
         /// <summary>
        /// Contains the warning code, if any. This is the overall warning code which is the combination of available warnings
        /// </summary>
        public Int32 WarningCode { get; set; }
        /// <summary>
        /// Contains the error code, if any
        /// </summary>
        public Int32 ErrorCode { get; set; }
        /// <summary>
        /// Append the warning code to the overall warning code.
        /// </summary>
        /// <param name="code">The warning code to append</param>
        /// <param name="message">A message to append</param>
        public void AddWarning(PrireTiaWarningCode code, string message)
        {
            // Append warning code
            WarningCode |= (Int32)code;

            // Append warning message
            if (String.IsNullOrEmpty(Message))
            {
                // The first message replaces an empty or null Message, so the text never starts
                // with a blank line.
                Message = message;
            }
            else
            {
                // Later messages go on new lines; e.g. adding "A" then "B" gives "A" + NewLine +
                // "B". Repeating a warning code leaves WarningCode unchanged but still appends its
                // message again.
                Message = Message + Environment.NewLine + message;
            }
        }
    }
}
