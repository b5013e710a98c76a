// Stand-in for the messaging of the outside servers (not available here): the reply payloads the
// data-engine and signature-engine stand-ins publish through Prism's IEventAggregator.
using System;
using System.Collections.Generic;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using SecurityInterfaces;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// All stored custom methods, the reply to QueryCustomMethods.
    /// </summary>
    public class CustomMethodQueryEvent : ICustomMethodQueryEvent
    {
        public IEnumerable<CustomMethodData> Methods { get; set; }
    }

    /// <summary>
    /// Reply to AddOrUpdateCustomMethod.
    /// </summary>
    public class AddOrUpdateCustomMethodEvent : IAddOrUpdateCustomMethodEvent
    {
        public bool IsSucceeded { get; set; }

        /// <summary>
        /// MethodGroupDataId of the stored method.
        /// </summary>
        public Guid MethodId { get; set; }
    }

    /// <summary>
    /// Reply to VerifyImportingCustomMethod.
    /// </summary>
    public class ImportingCustomMethodVerifiedEvent : IImportingCustomMethodVerifiedEvent
    {
        public bool IsSucceeded { get; set; }
    }

    /// <summary>
    /// Reply to VerifyCustomMethod.
    /// </summary>
    public class CustomMethodVerifiedEvent : ICustomMethodVerifiedEvent
    {
        public bool IsSucceeded { get; set; }

        public ElectronicSignature ElectronicSignature { get; set; }
    }

    /// <summary>
    /// Reply to SignCustomMethod.
    /// </summary>
    public class CustomMethodSignedEvent : ICustomMethodSignedEvent
    {
        public bool IsSucceeded { get; set; }

        public string Reason { get; set; }

        /// <summary>
        /// All signatures of the method, the new one last.
        /// </summary>
        public List<SignatureEntry> Signatures { get; set; }

        /// <summary>
        /// The raw HMAC bytes of the new signature (empty when signing failed).
        /// </summary>
        public byte[] Signature { get; set; }
    }
}
