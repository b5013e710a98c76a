using System;
using System.Collections.Generic;
using SecurityInterfaces;

namespace NanoDropOne.Clients.Core.Interfaces.Security
{
    /// <summary>
    /// Client of the security service: user rights, policies, credentials and the audit trail.
    /// </summary>
    public interface ISecurityService
    {
        bool IsAccessAllowed(string right);

        bool GetBooleanPolicyValue(string policyKey);

        /// <summary>
        /// Checks a user's name and password, as the signature dialog asks for them.
        /// </summary>
        bool ValidateCredentials(string userName, string password);

        void AddAuditEvent(AuditEventId eventId, AuditEventCategory eventCategory, AuditEventSeverity eventSeverity,
            List<string> details, string eventDescription, Guid id, string source);
    }
}
