/*
 * A plain holder for one audit-trail record. It has only settable auto-properties, with no checks
 * or logic.
 */
using System;
using System.Collections.Generic;
using SecurityInterfaces;

namespace Pegasus.Client.Core.Domain.UserAuditEvents
{
    /// <summary>
    /// One record of the audit trail.
    /// </summary>
    public class AuditTrailEntry
    {
        public DateTime Time { get; set; }

        public string User { get; set; }

        public AuditEventId EventId { get; set; }

        public AuditEventCategory Category { get; set; }

        public AuditEventSeverity Severity { get; set; }

        /// <summary>
        /// Nothing here creates the list, so it may be null.
        /// </summary>
        public List<string> Details { get; set; }

        public string Description { get; set; }

        public Guid Id { get; set; }

        public string Source { get; set; }
    }
}
