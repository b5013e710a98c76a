using System;
using System.Collections.Generic;

namespace SecurityInterfaces
{
    /// <summary>
    /// Audit-trail event ids. Names that mean the same event share one value.
    /// </summary>
    public enum AuditEventId
    {
        DataModification = 0,
        CustomMethodWasRecorded = DataModification,
        CustomMethodSigned = 1,
        CustomMethodWasSigned = CustomMethodSigned,
        CustomMethodSigningFailed = 2,
        SigningFailure = CustomMethodSigningFailed,
        CustomMethodSigningError = 3,
        CommonMethodDeleted = 4,
        CustomMethodExported = 5
    }

    /// <summary>
    /// Audit-trail categories.
    /// </summary>
    public enum AuditEventCategory
    {
        Signature,
        CustomMethodManagement,
        DataManagement,
        SecurityConfiguration,
        ActionFailed,
        UserPolicyViolations
    }

    /// <summary>
    /// Audit-trail severities.
    /// </summary>
    public enum AuditEventSeverity
    {
        Success,
        Informational,
        HighCritical
    }

    /// <summary>
    /// One electronic signature of a custom method.
    /// </summary>
    public class SignatureEntry
    {
        public string Signer { get; set; }

        public DateTime SignAt { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// The signature value, base64.
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// Whether the signature still matches the signed method.
        /// </summary>
        public bool IsValid { get; set; }
    }

    /// <summary>
    /// The signatures of a custom method as the signature engine verified them.
    /// </summary>
    public class ElectronicSignature
    {
        public List<SignatureEntry> Signatures { get; set; } = new List<SignatureEntry>();

        public SignatureEntry LastSignature { get; set; }
    }
}
