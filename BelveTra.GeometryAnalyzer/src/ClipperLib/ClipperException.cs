/*
 * Exception that only carries a description, passed on as its message.
 */
using System;

namespace BelveTra.GeometryAnalyzer.ClipperLib
{
    internal class ClipperException : Exception
    {
        public ClipperException(string description) : base(description)
        {
        }
    }
}
