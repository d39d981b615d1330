/*
 * An Exception subtype carrying no message, inner exception or extra data.
 */
using System;

namespace Core.Helpers.Exceptions
{
    public class CameraNotFoundException : Exception
    {
        public CameraNotFoundException()
        {
        }
    }
}
