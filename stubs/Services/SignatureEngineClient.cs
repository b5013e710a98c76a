// Stand-in for the signature engine server (not available here): signs stored custom methods with
// an HMAC-SHA256, keeps the signatures per method in a JSON file, verifies them against the current
// method, and checks the signature a .method file carries. Replies are published as the events the
// view models subscribe to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DataStorage.SharedObjects;
using NServiceKit.Text;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Events;
using SecurityInterfaces;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// Signature engine stand-in. A signature is HMAC-SHA256(key, JSV of the method's parameters
    /// + signer + reason + signing time). The method's MethodGroupDataId is left out of the signed
    /// text: it names the stored record, not its content, and an import may store a method under a
    /// new id. Signatures are kept in <see cref="FileName"/> in the store folder.
    /// </summary>
    public class SignatureEngineClient : ISignatureEngineClient
    {
        /// <summary>
        /// Name of the signature file in the store folder.
        /// </summary>
        public const string FileName = "SignatureEngine.json";

        private readonly IEventAggregator _eventAggregator;
        private readonly DataEngineClient _dataEngine;
        private readonly byte[] _key;
        private readonly object _lock = new object();
        private readonly Dictionary<Guid, List<SignatureEntry>> _signatures;

        /// <summary>
        /// Creates the engine over the data engine's methods, with the HMAC key
        /// <paramref name="key"/> (UTF-8), keeping its signatures in <paramref name="storeFolder"/>.
        /// </summary>
        public SignatureEngineClient(IEventAggregator eventAggregator, DataEngineClient dataEngine, string key, string storeFolder)
        {
            _eventAggregator = eventAggregator;
            _dataEngine = dataEngine;
            _key = Encoding.UTF8.GetBytes(key);
            StorePath = Path.Combine(storeFolder, FileName);
            _signatures = StoreJson.Load<Dictionary<Guid, List<SignatureEntry>>>(StorePath) ?? new Dictionary<Guid, List<SignatureEntry>>();
        }

        /// <summary>
        /// Full path of the signature file.
        /// </summary>
        public string StorePath { get; }

        /// <summary>
        /// Signs the stored method; publishes ICustomMethodSignedEvent with all its signatures and the
        /// new HMAC. Fails when the method is not stored or the signer is empty.
        /// </summary>
        public void SignCustomMethod(Guid methodId, string signer, string reason)
        {
            CustomMethodData method = _dataEngine.FindCustomMethod(methodId);
            var reply = new CustomMethodSignedEvent { Reason = reason, Signature = Array.Empty<byte>() };

            lock (_lock)
            {
                if (method != null && !string.IsNullOrWhiteSpace(signer))
                {
                    DateTime now = DateTime.Now;
                    DateTime signAt = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, now.Kind);
                    byte[] hmac = ComputeSignature(method.Method, signer, reason, signAt);
                    var entry = new SignatureEntry
                    {
                        Signer = signer,
                        SignAt = signAt,
                        Reason = reason,
                        Signature = Convert.ToBase64String(hmac),
                        IsValid = true
                    };

                    List<SignatureEntry> list = SignaturesOf(methodId);
                    list.Add(entry);
                    if (TrySave())
                    {
                        reply.IsSucceeded = true;
                        reply.Signature = hmac;
                    }
                    else
                    {
                        list.Remove(entry);
                    }
                }

                reply.Signatures = SignaturesOf(methodId).Select(StoreJson.Clone).ToList();
            }

            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>().Publish(reply);
        }

        /// <summary>
        /// Recomputes every signature of the method against the stored method; publishes
        /// ICustomMethodVerifiedEvent, succeeded when the method exists, is signed and its last
        /// signature (the latest SignAt) is valid.
        /// </summary>
        public void VerifyCustomMethod(Guid methodId)
        {
            CustomMethodData method = _dataEngine.FindCustomMethod(methodId);
            var electronicSignature = new ElectronicSignature();

            lock (_lock)
            {
                foreach (SignatureEntry stored in SignaturesOf(methodId))
                {
                    SignatureEntry entry = StoreJson.Clone(stored);
                    entry.IsValid = method != null && Matches(method.Method, entry, DecodeOrNull(entry.Signature));
                    electronicSignature.Signatures.Add(entry);
                }
            }

            electronicSignature.LastSignature = electronicSignature.Signatures
                .Select((entry, order) => (entry, order))
                .OrderBy(p => p.entry.SignAt)
                .ThenBy(p => p.order)
                .Select(p => p.entry)
                .LastOrDefault();

            var reply = new CustomMethodVerifiedEvent
            {
                IsSucceeded = method != null && electronicSignature.LastSignature != null && electronicSignature.LastSignature.IsValid,
                ElectronicSignature = electronicSignature
            };

            _eventAggregator.GetEvent<PubSubEvent<ICustomMethodVerifiedEvent>>().Publish(reply);
        }

        /// <summary>
        /// Checks the "signature:" value of a .method file. The export writes the base64 HMAC of the
        /// signing it did just before; so the value must be a signature this engine issued (found by
        /// its value among all kept signatures), and recomputing that signature over the file's
        /// method with its signer, reason and time must give the same bytes. A file whose method was
        /// changed gives other bytes and fails; so does a signature this engine never issued.
        /// Publishes IImportingCustomMethodVerifiedEvent.
        /// </summary>
        public void VerifyImportingCustomMethod(CustomMethodData method, string signature)
        {
            byte[] expected = DecodeOrNull(signature);
            bool succeeded = false;
            if (method?.Method != null && expected != null)
            {
                lock (_lock)
                {
                    succeeded = _signatures.Values
                        .SelectMany(list => list)
                        .Where(entry => entry.Signature == signature.Trim())
                        .Any(entry => Matches(method.Method, entry, expected));
                }
            }

            _eventAggregator.GetEvent<PubSubEvent<IImportingCustomMethodVerifiedEvent>>()
                            .Publish(new ImportingCustomMethodVerifiedEvent { IsSucceeded = succeeded });
        }

        /// <summary>
        /// Keeps the signatures an imported file carried as the signatures of the saved method
        /// (replacing any it had). They are checked again by VerifyCustomMethod; when the import
        /// renamed the method they no longer match, since the name is part of the signed text.
        /// </summary>
        public void ImportCustomMethodSignature(Guid methodId, string username, string reason, bool isMethodNameUpdated, List<SignatureEntry> signatures)
        {
            lock (_lock)
            {
                _signatures[methodId] = (signatures ?? new List<SignatureEntry>()).Where(s => s != null).Select(StoreJson.Clone).ToList();
                TrySave();
            }
        }

        /// <summary>
        /// HMAC-SHA256 over the JSV of the parameters (without MethodGroupDataId), the signer, the
        /// reason and the signing time (UTC, whole seconds).
        /// </summary>
        private byte[] ComputeSignature(CustomMethodParametersInfo method, string signer, string reason, DateTime signAt)
        {
            CustomMethodParametersInfo content = StoreJson.Clone(method);
            content.MethodGroupDataId = Guid.Empty;
            string text = TypeSerializer.SerializeToString(content)
                          + "\n" + (signer ?? string.Empty)
                          + "\n" + (reason ?? string.Empty)
                          + "\n" + signAt.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            return HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(text));
        }

        private bool Matches(CustomMethodParametersInfo method, SignatureEntry entry, byte[] signature)
        {
            return signature != null
                && CryptographicOperations.FixedTimeEquals(ComputeSignature(method, entry.Signer, entry.Reason, entry.SignAt), signature);
        }

        private static byte[] DecodeOrNull(string base64)
        {
            if (string.IsNullOrWhiteSpace(base64))
            {
                return null;
            }

            try
            {
                return Convert.FromBase64String(base64.Trim());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private List<SignatureEntry> SignaturesOf(Guid methodId)
        {
            if (!_signatures.TryGetValue(methodId, out List<SignatureEntry> list))
            {
                list = new List<SignatureEntry>();
                _signatures[methodId] = list;
            }

            return list;
        }

        private bool TrySave()
        {
            try
            {
                StoreJson.Save(StorePath, _signatures.Where(p => p.Value.Count > 0).ToDictionary(p => p.Key, p => p.Value));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
