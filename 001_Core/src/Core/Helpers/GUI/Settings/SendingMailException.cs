/*
 * Exception type that only passes its message string to Exception.
 */
using System;

namespace Core.Helpers.GUI.Settings
{
    public class SendingMailException : Exception
    {
        public SendingMailException(string error) : base(error)
        {
        }
    }
}
