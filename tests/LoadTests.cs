/*
 * Checks how the plug-in installs and removes its Harmony patches. A normal load installs ten
 * patches, and an unload removes them again. If another Harmony owner has reshaped a method the
 * plug-in patches, the load undoes every patch it made and level generation stays native. Patched
 * counts only methods whose patch owners include the plug-in's id, so the other owner's transpiler
 * is never counted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using Xunit;

namespace RandomExtractionOrder.Tests
{
    public class LoadTests : PluginTest
    {
        private static MethodBase[] Patched() =>
            Harmony.GetAllPatchedMethods().Where(method => Harmony.GetPatchInfo(method).Owners.Contains(Plugin.Id)).ToArray();

        [Fact]
        public void LoadingInstallsAllTenPatchesAndUnloadingRemovesThem()
        {
            Load();

            MethodBase[] patched = Patched();
            Assert.Equal(10, patched.Length);
            Assert.Contains(patched, method => method.DeclaringType == typeof(ExtractionPoint) && method.Name == "Start");
            // The declaring type's own declaring type is LevelGenerator, so this matches a method
            // of a type nested inside it, like the enumerator patched in the next test.
            Assert.Contains(patched, method => method.DeclaringType.DeclaringType == typeof(LevelGenerator));
            Assert.Contains(patched, method => method.Name == nameof(MenuManager.PageOpen));
            Assert.Contains("Random Extraction Order 0.5.6 loaded.", Log);

            Unload();
            Assert.Empty(Patched());
            Assert.Null(Plugin.Instance);
        }

        [Fact]
        public void AFailedPatchUnpatchesAllAndLeavesTheGameNative()
        {
            // Another mod that loads ExtractionAmount a second time leaves the transpiler no single load.
            var other = new Harmony("tests.other");
            other.Patch(AccessTools.EnumeratorMoveNext(AccessTools.Method(typeof(LevelGenerator), "TileGeneration")),
                transpiler: new HarmonyMethod(typeof(LoadTests), nameof(LoadAmountTwice)));
            try
            {
                Load();
                Assert.Null(Plugin.Instance);
                Assert.Empty(Patched());
                Assert.Contains("Patches could not be installed; vanilla behavior retained.", Log);

                SemiFunc.MenuActionSingleplayerGame("A");
                Frames(2);
                // Three map extractions is the unpatched count; with the plug-in's patches in
                // place the host gets four.
                Assert.Equal(3, MapRooms);
            }
            finally
            {
                // Removed in finally so the other owner's transpiler cannot reach later tests,
                // which share Harmony's patches process-wide.
                other.UnpatchAll("tests.other");
            }
        }

        /// <summary>
        /// Before each load of ExtractionAmount it emits Dup, a cloned load and Pop. The copied
        /// instance is read and its value dropped, so the stack and the result stay as before, but
        /// the field is now loaded twice.
        /// </summary>
        private static IEnumerable<CodeInstruction> LoadAmountTwice(IEnumerable<CodeInstruction> instructions)
        {
            FieldInfo amount = AccessTools.Field(typeof(LevelGenerator), nameof(LevelGenerator.ExtractionAmount));
            foreach (CodeInstruction instruction in instructions)
            {
                if (instruction.LoadsField(amount))
                {
                    yield return new CodeInstruction(OpCodes.Dup);
                    yield return instruction.Clone();
                    yield return new CodeInstruction(OpCodes.Pop);
                }
                yield return instruction;
            }
        }
    }
}
