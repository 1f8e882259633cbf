/*
 * Exception whose Message is the text given to the constructor followed by " not found."; the
 * drop-down throws it for unknown items.
 */
using System;


namespace RalveBex.Controls
{
    // Non Com exposed Exception
    internal class ItemNotFoundException : Exception
    {
        private string _message = string.Empty;

        public ItemNotFoundException(string message)
        {
            this._message = message;
        }

        public override string Message
        {
            get
            {
                return this._message + " not found.";
            }
        }
    }
}
