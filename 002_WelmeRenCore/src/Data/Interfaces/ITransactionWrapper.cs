using System;

namespace WelmeRen.Core.Data.Interfaces
{
    /// <summary>
    /// A transaction wrapper interface for the Host CAD transaction layer.
    /// </summary>
    public interface ITransactionWrapper : IDisposable
    {
        /// <summary>
        /// Commit the transaction
        /// </summary>
        void Commit();
    }
}
