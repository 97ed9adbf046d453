namespace Norrolia.Core.Services
{
    /// <summary>
    /// Clipboard stack mode behavior for managing history.
    /// </summary>
    public enum ClipStackMode
    {
        /// <summary>
        /// FIFO is 0, so it is the default mode.
        /// </summary>
        FIFO,  // First In, First Out - standard list behavior
        LIFO   // Last In, First Out - move existing up, new on top
    }

    /// <summary>
    /// Sensitive data types detected by the security scanner.
    /// </summary>
    public enum SensitiveDataType
    {
        /// <summary>
        /// None is 0 and means nothing was detected.
        /// </summary>
        None,
        /// <summary>
        /// Shares some member names with SecureNoteCategory but not their numbers. LicenceLogiciel
        /// is 1 here and 5 there, so convert by name.
        /// </summary>
        LicenceLogiciel,
        IBAN,
        CreditCard,
        ApiKey,
        Password,
        TokenCrypto
    }

    /// <summary>
    /// Password strength classification.
    /// </summary>
    public enum PasswordStrength
    {
        /// <summary>
        /// The numeric order follows the member order from Faible up to Fort.
        /// </summary>
        Faible,
        Correct,
        Fort
    }

    /// <summary>
    /// Confidence level for sensitive data detection results.
    /// </summary>
    public enum DetectionConfidence
    {
        Low,
        Medium,
        High
    }
}
