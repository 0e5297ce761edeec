/*
 * Attribute carrying a read-only message string for the member it decorates, set only through its
 * constructor.
 */
using System;

namespace Brarovo.Front.Api.NovitusCashRegisterPlugin.Attributes
{
    internal class ReturnCodeAttribute : Attribute
    {
                
        public ReturnCodeAttribute(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
