using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataStorage.SharedObjects;
using NanoDropOne.Client.Core.Domain.Importer;
using NanoDropOne.Clients.Core.Interfaces.Security;
using NServiceKit.Text;
using Pegasus.Client.Core.Domain.DataShuffle;
using Pegasus.Client.Core.Messaging;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Events;
using SecurityInterfaces;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// What import, export and signing rest on: the .method file's layers, the legacy SQL lines,
    /// the signature engine and the security service.
    /// </summary>
    public class FileAndSignatureTests
    {
        [Fact]
        public void AesLayerDecryptsCipherTextAndPassesPlainTextThrough()
        {
            const string text = "idguid:1234\ncustommethodparaminfo:1234:{MethodName:Protein}";
            var cipher = EncryptionDecryptionWithAes.EncryptString("key", text);

            Assert.NotEqual(text, cipher);
            Assert.Equal(text, EncryptionDecryptionWithAes.DecryptString("key", cipher));
            Assert.Equal(text, EncryptionDecryptionWithAes.DecryptString("key", text));
        }

        [Fact]
        public void JsvKeepsTheNestedMethodOfALegacyBlob()
        {
            var method = TestHost.FormulaMethod();
            var blob = TypeSerializer.SerializeToString(new Dictionary<string, string> { ["CustomMethod_Params"] = TypeSerializer.SerializeToString(method) });

            var sets = TypeSerializer.DeserializeFromString<Dictionary<string, object>>(blob)["CustomMethod_Params"];
            var read = TypeSerializer.DeserializeFromString<CustomMethodParametersInfo>(sets.ToString());

            Assert.Equal(method.MethodGroupDataId, read.MethodGroupDataId);
            Assert.Equal(CustomMethodUnitsEnum.ng_µl, read.ResultUnits);
            Assert.Equal("A(260)", read.FormulaList.Single().Equation);
        }

        [Fact]
        public void LegacySqlLinesGiveTheirColumns()
        {
            var group = Transformer.MethodToSQLGroups("INSERT OR REPLACE INTO Groups (_id, Name, GroupDataId) VALUES (7, 'It''s mine', 12);");
            var data = Transformer.MethodToGroupData("INSERT OR REPLACE INTO GroupData (_id, BlobData) VALUES (12, '{CustomMethod_Params:x}')");

            Assert.Equal("12", group.GroupDataId);
            Assert.Equal("It's mine", group.Columns["Name"]);
            Assert.Equal(group.GroupDataId, data._id);
            Assert.Equal("{CustomMethod_Params:x}", data.BlobData);
            Assert.Throws<FormatException>(() => Transformer.MethodToSQLGroups("INSERT OR REPLACE INTO Groups (_id, Name) VALUES (1)"));
        }

        [Fact]
        public void SignaturesVerifyUntilTheMethodChanges()
        {
            using var host = new TestHost();
            var events = host.Resolve<IEventAggregator>();
            var data = host.Resolve<IDataEngineClient>();
            var signer = host.Resolve<ISignatureEngineClient>();
            var method = new CustomMethodData { Method = TestHost.FormulaMethod(), Author = "analyst", CreationDate = DateTime.Now };
            data.AddOrUpdateCustomMethod(method);
            ICustomMethodSignedEvent signed = null;
            ICustomMethodVerifiedEvent verified = null;
            events.GetEvent<PubSubEvent<ICustomMethodSignedEvent>>().Subscribe(e => signed = e);
            events.GetEvent<PubSubEvent<ICustomMethodVerifiedEvent>>().Subscribe(e => verified = e);

            signer.SignCustomMethod(method.Method.MethodGroupDataId, "analyst", "Approved");
            signer.VerifyCustomMethod(method.Method.MethodGroupDataId);
            Assert.True(signed.IsSucceeded);
            Assert.True(verified.IsSucceeded);
            Assert.Equal("analyst", verified.ElectronicSignature.LastSignature.Signer);

            method.Method.AnalysisWavelength = 280;
            data.AddOrUpdateCustomMethod(method);
            signer.VerifyCustomMethod(method.Method.MethodGroupDataId);
            Assert.False(verified.IsSucceeded);
            Assert.False(verified.ElectronicSignature.Signatures.Single().IsValid);
        }

        [Fact]
        public void SecurityServiceChecksUsersRightsAndWritesTheAuditTrail()
        {
            using var host = new TestHost();
            var security = host.Resolve<ISecurityService>();

            Assert.True(security.ValidateCredentials("analyst", "secret"));
            Assert.False(security.ValidateCredentials("analyst", "wrong"));
            Assert.True(security.IsAccessAllowed("ManageCustomMethods"));
            Assert.False(security.GetBooleanPolicyValue("options ForceSignCustomMethod"));

            security.AddAuditEvent(AuditEventId.CommonMethodDeleted, AuditEventCategory.CustomMethodManagement, AuditEventSeverity.Success,
                new List<string> { "Protein deleted" }, "deleted", Guid.NewGuid(), "Protein deleted");
            Assert.Contains("Protein deleted", File.ReadAllText(Path.Combine(host.Folder, "data", "audit.log")));
        }
    }
}
