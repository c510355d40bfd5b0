/*
 * Tests the hook that watches KSA saves. While it is installed, making or loading a save records
 * the save's id, and making one also raises a flag that ConsumeSaved clears on its first read.
 * Once the hook is removed, neither is seen and the id is null.
 */
using KSA;

namespace KSArmory.Tests;

[Collection("Host")]
public sealed class SaveHookTests
{
    [Fact]
    public void SavesMadeAndLoadedAreSeenUntilTheHookIsRemoved()
    {
        SaveHook.Install();
        try
        {
            UncompressedSave.Make("made");
            Assert.Equal("made", SaveHook.OpenSaveId);
            Assert.True(SaveHook.ConsumeSaved());
            Assert.False(SaveHook.ConsumeSaved());

            new UncompressedSave("loaded").Load();
            Assert.Equal("loaded", SaveHook.OpenSaveId);
            Assert.False(SaveHook.ConsumeSaved());
        }
        finally
        {
            SaveHook.Remove();
        }

        UncompressedSave.Make("unseen");
        new UncompressedSave("unseen").Load();
        Assert.Null(SaveHook.OpenSaveId);
        Assert.False(SaveHook.ConsumeSaved());
    }
}
