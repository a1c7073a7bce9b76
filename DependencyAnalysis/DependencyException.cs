/*
 * An exception type that passes only a message string to its base Exception.
 */
using System;

namespace DependencyAnalysis
{
    public class DependencyException : Exception
    {
        public DependencyException(string message) : base(message)
        {
        }
    }
}
