/*
 * Runs xunit checks on the SyraVia engine, building a fresh instance in each fact and comparing
 * the integer status of each call against Ok or Error. The helpers write a three-line skin file to
 * a unique temp path and load it, so the facts that need a loaded skin start from the same state.
 * Most facts check call order: a call succeeds only after its matching setup call (init, begin,
 * load or apply) and fails again once that state is undone. The last fact checks how
 * Module.ThrowHResult turns an HRESULT into an exception.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NorbeRel;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// Status values returned by the engine's calls, success and failure.
    /// </summary>
    private const int Ok = 1;
    private const int Error = 0;

    // A skin named "Plain" with two added skin styles, ids 1 and 2.
    private static string WriteSkin()
    {
        // A new Guid per call gives each test its own file, so facts running in parallel never
        // read or overwrite each other's skin.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".skf");
        File.WriteAllText(path, "Plain\nDialog\nMenu\n");
        return path;
    }

    private static SyraVia LoadedSkin()
    {
        SyraVia skin = new SyraVia();
        // Asserting the load here makes a bad skin file fail inside the helper instead of at some
        // later, less clear assert.
        Assert.Equal(Ok, skin.LoadSkinFromFile(WriteSkin()));
        return skin;
    }

    [Fact]
    public void InitSCComponentLoadsAndAppliesTheSkinFile()
    {
        SyraVia skin = new SyraVia();
        // No skin is set yet, so updating a control fails until SkinFile is assigned and
        // InitSCComponent runs.
        Assert.Equal(Error, skin.UpdateControl(3));
        skin.SkinFile = WriteSkin();
        skin.InitSCComponent();
        Assert.Equal(Ok, skin.UpdateControl(3));
        Assert.Equal(Ok, skin.DoDecorate(101));
        Assert.Equal(Ok, skin.RemoveSkin());
        // Removal works once; a second RemoveSkin finds nothing to remove.
        Assert.Equal(Error, skin.RemoveSkin());
    }

    [Fact]
    public void SkinLoadingFailsForMissingFileOrResourceAndApplyNeedsASkin()
    {
        SyraVia skin = new SyraVia();
        Assert.Equal(Error, skin.LoadSkinFromFile(Path.Combine(Path.GetTempPath(), "missing.skf")));
        Assert.Equal(Error, skin.ApplySkin());
        // With the same first argument, 0 as the second argument fails while 7 succeeds.
        Assert.Equal(Error, skin.LoadSkinFromResource(1, 0));
        Assert.Equal(Ok, skin.LoadSkinFromResource(1, 7));
        Assert.Equal(0, skin.ChengeSkinForComponent(null));
        Assert.Equal(Ok, skin.UpdateControl(1));
        Assert.Equal(Ok, skin.ClearSkin());
        // ClearSkin drops the loaded resource skin, so there is nothing left to apply.
        Assert.Equal(Error, skin.ApplySkin());
    }

    [Fact]
    public void DecorationNeedsInitAndSkipsExcludedWindows()
    {
        SyraVia skin = new SyraVia();
        Assert.Equal(Ok, skin.SetDecorationMode(SyraVia.SC_SHADOW));
        // Setting the mode succeeds without init, but decorating and deinit both fail until
        // InitDecoration.
        Assert.Equal(Error, skin.DoDecorate(201));
        Assert.Equal(Error, skin.DeInitDecoration());
        Assert.Equal(Ok, skin.InitDecoration(false));
        Assert.Equal(Ok, skin.DoDecorate(201));
        Assert.Equal(Ok, skin.DecorateAs(202, SyraVia.SC_AW_TYPE_DIALOG));
        Assert.Equal(Ok, skin.DoNotDecorate(201));
        // Undecorating the same window twice fails the second time.
        Assert.Equal(Error, skin.DoNotDecorate(201));
        Assert.Equal(Ok, skin.ExcludeWnd(203, true));
        // An excluded window refuses decoration until IncludeWnd releases it.
        Assert.Equal(Error, skin.DoDecorate(203));
        Assert.Equal(Ok, skin.IncludeWnd(203, false));
        Assert.Equal(Ok, skin.DoDecorate(203));
        Assert.Equal(Ok, skin.DeInitDecoration());
        // After DeInitDecoration, both undecorating and decorating fail again.
        Assert.Equal(Error, skin.DoNotDecorate(202));
        Assert.Equal(Error, skin.DoDecorate(204));
    }

    [Fact]
    public void ClearWndDropsOnlyWindowsTheEngineHolds()
    {
        SyraVia skin = new SyraVia();
        // ClearWnd fails for a window the engine never recorded; ExcludeWnd records 301, so
        // exactly one clear then succeeds.
        Assert.Equal(Error, skin.ClearWnd(301, true));
        Assert.Equal(Ok, skin.ExcludeWnd(301, true));
        Assert.Equal(Ok, skin.ClearWnd(301, true));
        Assert.Equal(Error, skin.ClearWnd(301, true));
        Assert.Equal(Ok, skin.ExcludeThreadWindows(12, true));
        Assert.Equal(Ok, skin.IncludeThreadWindows(12, false));
    }

    [Fact]
    public void AdditionalThreadsAreCounted()
    {
        SyraVia skin = new SyraVia();
        // Deleting with no thread added fails, so one add allows exactly one delete.
        Assert.Equal(Error, skin.DeleteAdditionalThread());
        Assert.Equal(Ok, skin.AddAdditionalThread());
        Assert.Equal(Ok, skin.DeleteAdditionalThread());
        Assert.Equal(Error, skin.DeleteAdditionalThread());
    }

    [Fact]
    public void AddedSkinsAreKnownByTheirIdOnly()
    {
        SyraVia skin = LoadedSkin();
        Assert.Equal(Ok, skin.ApplyAddedSkin(401, 2));
        // The skin file yields added ids 1 and 2 only, so id 3 is unknown.
        Assert.Equal(Error, skin.ApplyAddedSkin(401, 3));
        Assert.Equal(Error, skin.RemoveAddedSkin(3));
        Assert.Equal(Ok, skin.RemoveAddedSkin(2));
        Assert.Equal(Ok, skin.DeleteAddedSkin(2));
        Assert.Equal(Error, skin.DeleteAddedSkin(2));
        Assert.Equal(Error, skin.ApplyAddedSkin(401, 2));
        Assert.Equal(Ok, skin.ClearSkin());
        // ClearSkin also discards id 1, which was never deleted.
        Assert.Equal(Error, skin.ApplyAddedSkin(401, 1));
    }

    [Fact]
    public void HslChangesNeedBegin()
    {
        SyraVia skin = new SyraVia();
        // HSL calls for id 7 fail until BeginHSL opens it, and EndHSL closes it once.
        Assert.Equal(Error, skin.ModifyHSL(7, 120.0, 100.0, 100.0, 100.0));
        Assert.Equal(Error, skin.EndHSL(7));
        Assert.Equal(Ok, skin.BeginHSL(SyraVia.SC_BK_COLOR, 7));
        Assert.Equal(Ok, skin.ModifyHSL(7, 120.0, 100.0, 100.0, 100.0));
        Assert.Equal(Ok, skin.EndHSL(7));
        Assert.Equal(Error, skin.EndHSL(7));
    }

    [Fact]
    public void UpdatesNeedAnAppliedSkin()
    {
        SyraVia skin = LoadedSkin();
        // Loading alone is not enough; UpdateWindow needs ApplySkin first.
        Assert.Equal(Error, skin.UpdateWindow(501));
        Assert.Equal(Ok, skin.ApplySkin());
        Assert.Equal(Ok, skin.UpdateWindow(501));
        Assert.Equal(Ok, skin.UpdateControl(4));
    }

    [Fact]
    public void InitTerminateAndAboutRun()
    {
        // Init and Terminate are static and both report 0.
        Assert.Equal(0, SyraVia.Init());
        Assert.Equal(Ok, new SyraVia().AboutSyraVia());
        Assert.Equal(0, SyraVia.Terminate());
    }

    [Fact]
    public void LicenceKeysAreRefused()
    {
        SyraVia skin = new SyraVia();
        Assert.Equal(Error, skin.InitLicenKeys("Name", "Company", "name@example.org", "KEY-1234"));
        // Null arguments are refused with Error rather than an exception.
        Assert.Equal(Error, skin.InitLicenKeys(null, null, null, null));
    }

    [Fact]
    public void ThrowHResultRaisesMemoryOrComException()
    {
        // 0x8007000E is E_OUTOFMEMORY, which maps to OutOfMemoryException; E_FAIL becomes a
        // COMException that keeps the code.
        Assert.Throws<OutOfMemoryException>(() => Module.ThrowHResult(unchecked((int)0x8007000E)));
        COMException failure = Assert.Throws<COMException>(() => Module.ThrowHResult(unchecked((int)0x80004005)));
        Assert.Equal(unchecked((int)0x80004005), failure.ErrorCode);
    }
}
