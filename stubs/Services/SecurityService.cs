// Stand-in for the security server (not available here): users with passwords and rights, the
// boolean policies and the current user from a SecuritySettings object; the audit trail is written
// as JSON lines to a log file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using NanoDropOne.Clients.Core.Interfaces.Security;
using Pegasus.Client.Core.Domain.UserAuditEvents;
using SecurityInterfaces;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// One user of the security stand-in.
    /// </summary>
    public class SecurityUser
    {
        public string Name { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Rights such as "ManageCustomMethods".
        /// </summary>
        public List<string> Rights { get; set; } = new List<string>();
    }

    /// <summary>
    /// What the security stand-in knows, as the shell reads it from its settings.
    /// </summary>
    public class SecuritySettings
    {
        public List<SecurityUser> Users { get; set; } = new List<SecurityUser>();

        /// <summary>
        /// Boolean policies by name, e.g. "options ForceSignCustomMethod".
        /// </summary>
        public Dictionary<string, bool> Policies { get; set; } = new Dictionary<string, bool>();

        /// <summary>
        /// Name of the user working with the program.
        /// </summary>
        public string CurrentUser { get; set; }
    }

    /// <summary>
    /// Security service stand-in. User names compare without regard to case; passwords, rights and
    /// policy names compare exactly.
    /// </summary>
    public class SecurityService : ISecurityService
    {
        private static readonly JsonSerializerOptions _auditJson = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly SecuritySettings _settings;
        private readonly object _lock = new object();

        /// <summary>
        /// Creates the service over <paramref name="settings"/>, appending audit entries to
        /// <paramref name="auditLogPath"/> (its folder is created when missing).
        /// </summary>
        public SecurityService(SecuritySettings settings, string auditLogPath)
        {
            _settings = settings;
            AuditLogPath = auditLogPath;
        }

        /// <summary>
        /// The audit log file: one JSON AuditTrailEntry per line.
        /// </summary>
        public string AuditLogPath { get; }

        /// <summary>
        /// Whether the current user has <paramref name="right"/>.
        /// </summary>
        public bool IsAccessAllowed(string right)
        {
            SecurityUser user = FindUser(_settings.CurrentUser);
            return user?.Rights != null && user.Rights.Contains(right, StringComparer.Ordinal);
        }

        /// <summary>
        /// The policy's value; false when it is not set.
        /// </summary>
        public bool GetBooleanPolicyValue(string policyKey)
        {
            return policyKey != null
                && _settings.Policies != null
                && _settings.Policies.TryGetValue(policyKey, out bool value)
                && value;
        }

        /// <summary>
        /// Whether a user of that name exists with that password.
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            SecurityUser user = FindUser(userName);
            return user != null && password != null && string.Equals(user.Password, password, StringComparison.Ordinal);
        }

        /// <summary>
        /// Appends an AuditTrailEntry (time now, the current user) as one JSON line to the audit log.
        /// </summary>
        public void AddAuditEvent(AuditEventId eventId, AuditEventCategory eventCategory, AuditEventSeverity eventSeverity,
            List<string> details, string eventDescription, Guid id, string source)
        {
            var entry = new AuditTrailEntry
            {
                Time = DateTime.Now,
                User = _settings.CurrentUser,
                EventId = eventId,
                Category = eventCategory,
                Severity = eventSeverity,
                Details = details?.ToList() ?? new List<string>(),
                Description = eventDescription,
                Id = id,
                Source = source
            };

            string line = JsonSerializer.Serialize(entry, _auditJson) + Environment.NewLine;
            lock (_lock)
            {
                string directory = Path.GetDirectoryName(AuditLogPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.AppendAllText(AuditLogPath, line);
            }
        }

        private SecurityUser FindUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            return _settings.Users?.FirstOrDefault(u => u != null && string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
