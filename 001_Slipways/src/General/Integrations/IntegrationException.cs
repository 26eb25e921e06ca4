using System;

namespace Slipways.General.Integrations {
    /// <summary>
    /// Thrown by <see cref="IStoreIntegration"/> implementations when working with a store
    /// fails.
    /// </summary>
    public class IntegrationException : Exception {
        /// <summary>
        /// Carries only a message; no inner exception is kept.
        /// </summary>
        public IntegrationException(string message) : base(message) {
        }
    }
}
