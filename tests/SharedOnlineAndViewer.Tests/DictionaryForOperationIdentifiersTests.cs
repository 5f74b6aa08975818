/*
 * Checks that the operation-identifier dictionary writes to a per-program text file in a temporary
 * folder. It then checks that recreating the singleton over the same folder reads that file back,
 * so a repeated key keeps its first text while a new key is appended as a key, tab, text line.
 */
using System;
using System.IO;
using SharedOnlineAndViewer.Helpers;
using SharedOnlineAndViewer.SingleInstance;
using Xunit;

namespace SharedOnlineAndViewer.Tests
{
    public class DictionaryForOperationIdentifiersTests
    {
        [Fact]
        public void IdentifiersAreKeptAcrossARestartAndKeepTheirFirstText()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            try
            {
                InputIdentifier identifier = new InputIdentifier { MyDeviceName = "INTi2-A1", MySNo = "S100", MyChannelIndex = 1 };

                DictionaryForOperationIdentifiers.MakeNewInstance(folder, "Program");
                string key = DictionaryForOperationIdentifiers.Instance.GetIdentifierString(identifier);
                DictionaryForOperationIdentifiers.Instance.AddIdentifiers(key, "first");

                // A second MakeNewInstance on the same folder acts as a restart; the expected file
                // has no "second" line, so the saved entry was loaded and the duplicate key was
                // not written again.
                DictionaryForOperationIdentifiers.MakeNewInstance(folder, "Program");
                DictionaryForOperationIdentifiers.Instance.AddIdentifiers(key, "second");
                DictionaryForOperationIdentifiers.Instance.AddIdentifiers(key + "x", "third");
                Assert.Equal(new[] { key + "\tfirst", key + "x\tthird" }, File.ReadAllLines(Path.Combine(folder, "Program Operation Identifiers.txt")));
            }
            finally
            {
                // The recursive delete also removes the identifier file that the instance created
                // in the folder.
                Directory.Delete(folder, true);
            }
        }
    }
}
