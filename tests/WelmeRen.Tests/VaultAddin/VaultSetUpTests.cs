/*
 * Checks FactoryVaultInitUtils.InitailizeFactoryVault against an empty in-memory vault. The first
 * run creates two custom entity definitions and 12 property definitions, with their entity
 * classes, initial values and content-source mappings, and reports each addition on the console. A
 * second run creates nothing new, reports every item as already existing and prints no error.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using VaultStandIn;
using WelmeRen.VaultExplorer.Addin;
using Xunit;

namespace WelmeRen.Tests.VaultAddin
{
    [Collection("Vault connection")]
    public class VaultSetUpTests
    {
        private static string RunSetUp()
        {
            // Swaps Console.Out for a StringWriter to capture the report; finally puts the
            // original back even if set-up throws.
            var output = new StringWriter();
            TextWriter original = Console.Out;
            Console.SetOut(output);
            try { FactoryVaultInitUtils.InitailizeFactoryVault(); }
            finally { Console.SetOut(original); }
            return output.ToString();
        }

        [Fact]
        public void SetUpCreatesTheDefinitionsOnceAndSkipsThemTheSecondTime()
        {
            var vault = new InMemoryVault();
            VaultConnectionMgr.VaultConnection = new Connection(vault);

            string first = RunSetUp();
            Assert.Equal(new[] { VaultConstMgr.SYSTEMNAME_FACTORYASSETOBJECT, VaultConstMgr.SYSTEMNAME_FACTORYLAYOUTOBJECT },
                         vault.CustomEntityDefinitions.Select(d => d.Name));
            Assert.Equal(12, vault.PropertyDefinitions.Count);
            Assert.Equal(new[] { "FILE", "CUSTENT" }, vault.FindPropertyDefinition(VaultConstMgr.SYSTEMNAME_FACTORYASSETID).EntClassIds);
            Assert.Equal(true, vault.FindPropertyDefinition(VaultConstMgr.SYSTEMNAME_FACTORYASSETLIBRARYROOT).InitialValue);
            Assert.Equal(VaultConstMgr.CSPMONIKER_FACTORYASSETDATA,
                         vault.FindPropertyDefinition(VaultConstMgr.SYSTEMNAME_FACTORYASSETDATA).Mappings.Single().CtntSrcPropDefArray.Single().Moniker);
            Assert.Empty(vault.FindPropertyDefinition(VaultConstMgr.SYSTEMNAME_FACTORYINSTANCEID).Mappings);
            Assert.Equal(VaultConstMgr.CSP_PROVIDER_ID, vault.FindPropertyDefinition("Thumbnail").Mappings.Single().CtntSrcPropDefArray.Single().CtntSrcId);
            // Fourteen lines report additions while only 12 property definitions exist, so the
            // messages also cover items other than property definitions.
            Assert.Equal(14, first.Split('\n').Count(l => l.Contains("added successfully")));

            string second = RunSetUp();
            Assert.Equal(2, vault.CustomEntityDefinitions.Count);
            Assert.Equal(12, vault.PropertyDefinitions.Count);
            // The second run leaves Thumbnail with its single mapping rather than adding it again.
            Assert.Single(vault.FindPropertyDefinition("Thumbnail").Mappings);
            Assert.Equal(14, second.Split('\n').Count(l => l.Contains("already exist")));
            // A case-sensitive substring check on the whole output.
            Assert.DoesNotContain("error", second);
        }
    }
}
