/*
 * Checks two import helpers: the AES layer of a .method file, which must turn a known cipher text
 * back into the method text under the key "key" and hand back text that is already plain
 * unchanged, and the parsing of legacy SQL INSERT lines into a Groups row and a GroupData row.
 */
using System;
using NanoDropOne.Client.Core.Domain.Importer;
using Pegasus.Client.Core.Domain.DataShuffle;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// What import rests on: the .method file's AES layer and the legacy SQL lines.
    /// </summary>
    public class FileAndSignatureTests
    {
        [Fact]
        public void AesLayerDecryptsCipherTextAndPassesPlainTextThrough()
        {
            const string text = "idguid:1234\ncustommethodparaminfo:1234:{MethodName:Protein}";
            const string cipher = "3UbJzOr3zr6JOOrPT1Uv/sCOF/UbRgArxvVVnzL/J0qtYtEh1nCX/sbNsDesEyqDs1dCm0AKG4/+QypPiPppf3pD/BbSI+Ch6H+WWqU8UN4=";

            Assert.Equal(text, EncryptionDecryptionWithAes.DecryptString("key", cipher));
            Assert.Equal(text, EncryptionDecryptionWithAes.DecryptString("key", text));
        }

        [Fact]
        public void LegacySqlLinesGiveTheirColumns()
        {
            // The doubled quote in 'It''s mine' is SQL escaping, and the assertion below expects
            // the parsed Name column to hold a single quote.
            var group = Transformer.MethodToSQLGroups("INSERT OR REPLACE INTO Groups (_id, Name, GroupDataId) VALUES (7, 'It''s mine', 12);");
            var data = Transformer.MethodToGroupData("INSERT OR REPLACE INTO GroupData (_id, BlobData) VALUES (12, '{CustomMethod_Params:x}')");

            Assert.Equal("12", group.GroupDataId);
            Assert.Equal("It's mine", group.Columns["Name"]);
            // The group's GroupDataId of 12 must equal the GroupData row's _id, which is how the
            // two lines are tied together.
            Assert.Equal(group.GroupDataId, data._id);
            Assert.Equal("{CustomMethod_Params:x}", data.BlobData);
            // The column list names two columns but VALUES holds one, so the parser is expected to
            // raise FormatException.
            Assert.Throws<FormatException>(() => Transformer.MethodToSQLGroups("INSERT OR REPLACE INTO Groups (_id, Name) VALUES (1)"));
        }
    }
}
