using System;

namespace UGCFramework
{
    /// <summary>
    /// An object a ReferenceList pools: it needs a public parameterless constructor so the pool
    /// can make new ones, and one instance may sit in the pool only once.
    /// </summary>
    public interface IReference
    {
    }

    /// <summary>
    /// A broken framework rule, such as releasing a pooled reference twice.
    /// </summary>
    public class FrameworkException : Exception
    {
        public FrameworkException(string message) : base(message)
        {
        }
    }
}
