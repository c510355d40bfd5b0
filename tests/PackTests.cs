/*
 * Tests loading XML definition packs into the shared Catalogue. Packs in a batch are registered in
 * path order, references resolve across the batch, and the first holder of a name keeps it. A
 * switched-off family keeps only its library data and its parts are hidden. Family switches
 * persist in a JSON file. Values parse regardless of culture, and bad entries become faults. The
 * tests run in the Host collection because the catalogue and switches are shared statics.
 */
using System.Globalization;
using KSA;

namespace KSArmory.Tests;

[Collection("Host")]
public sealed class PackTests
{
    [Fact]
    public void ABatchResolvesAcrossItsPacksInPathOrderAndKeepsTheFirstHolder()
    {
        const string rounds = """
            <Pack Family="Batch">
              <Munition Name="batch_round" DisplayName="Round" />
              <Sensor Name="batch_eye" DisplayName="Eye" />
            </Pack>
            """;
        const string rails = """
            <Pack>
              <Launcher PartId="batch_rail" DisplayName="Rail" Munition="batch_round" Sensor="batch_eye" />
              <Launcher PartId="batch_lost" DisplayName="Lost" Munition="batch_nowhere" Sensor="batch_eye" />
            </Pack>
            """;

        // The files come in out of order, and bodies.xml gets no result. The other two come back
        // sorted as a.xml, then b.xml.
        var results = PackFiles.Register([("b.xml", rails), ("bodies.xml", "<Bodies />"), ("a.xml", rounds)], "TestMod");

        Assert.Equal(["a.xml", "b.xml"], results.Select(r => r.File));
        // a.xml adds its munition and sensor, while b.xml adds only the rail. The lost launcher
        // becomes a fault naming the mod, the part and the munition it cannot find.
        Assert.Equal(2, results[0].Result.Added);
        Assert.Equal(1, results[1].Result.Added);
        Assert.Contains(results[1].Result.Faults, f => f.StartsWith("TestMod: Launcher 'batch_lost'") && f.Contains("batch_nowhere"));

        // Registering the same munition name again under another display name is refused, and the
        // first definition stays.
        var again = PackFiles.Register([("c.xml", rounds.Replace("\"Round\"", "\"Impostor\""))], "TestMod").Single();
        Assert.Contains("Munition 'batch_round'", again.Result.Refused);
        Assert.Equal("Round", Catalogue.Munitions.Single(m => m.Name == "batch_round").DisplayName);
    }

    /// <summary>
    /// Builds a family pack with one of each library entry (munition, sensor, decoy and armour
    /// material) and five parts that use them.
    /// </summary>
    private static string Family(string family, string p) => $"""
        <Pack Family="{family}">
          <Munition Name="{p}round" DisplayName="Round" />
          <Sensor Name="{p}eye" DisplayName="Eye" />
          <Decoy Name="{p}flare" DisplayName="Flare" Kind="Flare" />
          <ArmourMaterial Name="{p}steel" DisplayName="Steel" />
          <Launcher PartId="{p}rail" DisplayName="Rail" Munition="{p}round" Sensor="{p}eye" />
          <Optic PartId="{p}optic" DisplayName="Optic" Sensor="{p}eye" />
          <SearchSet PartId="{p}set" DisplayName="Set" Sensor="{p}eye" />
          <Dispenser PartId="{p}dispenser" DisplayName="Dispenser" Kind="Flare" Decoy="{p}flare" />
          <Armour PartId="{p}plate" Material="{p}steel" />
        </Pack>
        """;

    [Fact]
    public void ASwitchedOffFamilyKeepsOnlyItsLibraryDataAndItsPartsAreHidden()
    {
        // The optic already carries the Hidden tag, so hiding it again must not add a second one.
        var rail = new PartTemplate("off_rail");
        var optic = new PartTemplate("off_optic");
        optic.EditorTags.Add(EditorTag.Hidden);
        ModLibrary.Add(rail.Id, rail);
        ModLibrary.Add(optic.Id, optic);

        // TestOff is in the off set, so its pack comes back marked disabled.
        var results = CoreDefinitions.Register(
            [("off.xml", Family("TestOff", "off_")), ("on.xml", Family("TestOn", "on_"))], new HashSet<string> { "TestOff" });

        var off = results.Single(r => r.Family == "TestOff");
        Assert.True(off.Disabled);
        // The disabled family adds only its four library entries, and its five part ids go into
        // DisabledParts. The switched-on family adds all nine.
        Assert.Equal(4, off.Result.Added);
        Assert.Contains(Catalogue.Munitions, m => m.Name == "off_round");
        Assert.Contains(Catalogue.Sensors, s => s.Name == "off_eye");
        Assert.Contains(Catalogue.Decoys, d => d.Name == "off_flare");
        Assert.Contains(Catalogue.ArmourMaterials, m => m.Name == "off_steel");
        Assert.Superset(new HashSet<string> { "off_rail", "off_optic", "off_set", "off_dispenser", "off_plate" },
            Catalogue.DisabledParts.ToHashSet());

        var on = results.Single(r => r.Family == "TestOn");
        Assert.False(on.Disabled);
        Assert.Equal(9, on.Result.Added);
        Assert.DoesNotContain("on_rail", Catalogue.DisabledParts);

        // Hiding runs after registration: it marks the rail hidden and leaves the optic with its
        // single tag.
        BuiltInFamilies.HideDisabledParts();
        Assert.True(rail.IsHidden);
        Assert.Single(optic.EditorTags);
    }

    [Fact]
    public void TheSwitchesAreWrittenAsTheMenuChangesThemAndReadBack()
    {
        // The switches file is deleted before and after the test, so each run starts with no saved
        // switches.
        var file = Path.Combine(AppContext.BaseDirectory, "KSArmory", "builtins.json");
        if (File.Exists(file)) File.Delete(file);
        try
        {
            Assert.Empty(BuiltInFamilies.ReadSwitches());

            // Remember makes a family known. Want(FamilyA, false) puts FamilyA alone in Wanted but
            // leaves OffAtStart empty.
            BuiltInFamilies.Remember("FamilyA");
            BuiltInFamilies.Remember("FamilyB");
            BuiltInFamilies.Want("FamilyA", false);
            Assert.Empty(BuiltInFamilies.OffAtStart);
            Assert.Equal(["FamilyA"], BuiltInFamilies.Wanted);

            // Switching all off writes both remembered families as off and adds them to
            // OffAtStart. Switching all on writes none off.
            BuiltInFamilies.WantAll(false);
            Assert.Superset(new HashSet<string> { "FamilyA", "FamilyB" }, BuiltInFamilies.ReadSwitches());
            Assert.Contains("FamilyB", BuiltInFamilies.OffAtStart);

            BuiltInFamilies.WantAll(true);
            Assert.Empty(BuiltInFamilies.ReadSwitches());

            // A truncated JSON array makes reading throw rather than read as empty.
            File.WriteAllText(file, "[\"FamilyA\"");
            Assert.ThrowsAny<System.Text.Json.JsonException>(() => BuiltInFamilies.ReadSwitches());
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void ValuesAreReadInvariantlyByTheMembersType()
    {
        var culture = CultureInfo.CurrentCulture;
        // German culture writes decimals with a comma, so any culture-bound parse of 0.5 or 1.5
        // would fail. The original culture is restored afterwards.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // Each value is parsed by the type of the member it fills: float, int, bool, enum,
            // nested Stages into BoostStage records, comma-separated attributes into double3, and
            // element text into a list of vectors.
            var pack = PackReader.Read("""
                <Pack>
                  <Munition Name="m" DisplayName="M" ChargeKg="0.5" FinsPerRound="4" HitsTerrain="true" Guidance="Seeker">
                    <Stages Seconds="1.5" Accel="20" />
                  </Munition>
                  <Launcher PartId="l" DisplayName="L" Munition="m" Sensor="s" TurretPivot="0.5,1,-2">
                    <GunMuzzles>1.25,0,0</GunMuzzles>
                  </Launcher>
                </Pack>
                """, "TestMod", null, null, null, null);

            Assert.Empty(pack.Faults);
            var round = Assert.Single(pack.Munitions);
            Assert.Equal(0.5f, round.ChargeKg);
            Assert.Equal(4, round.FinsPerRound);
            Assert.True(round.HitsTerrain);
            Assert.Equal(GuidanceMode.Seeker, round.Guidance);
            Assert.Equal([new BoostStage(1.5f, 20f)], round.Stages);
            var launcher = Assert.Single(pack.Launchers);
            Assert.Equal(new double3(0.5, 1, -2), launcher.TurretPivot);
            Assert.Equal([new double3(1.25, 0, 0)], launcher.GunMuzzles);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void EntriesThatCannotBeReadWholeAreFaultsNamingTheSource()
    {
        // Reading continues past bad entries and keeps only "whole". Each other entry leaves one
        // fault, prefixed with the mod, the element and its name, in document order.
        var pack = PackReader.Read("""
            <Pack>
              <Munition Name="whole" DisplayName="Whole" />
              <Munition Name="coloured" DisplayName="Coloured" Colour="red" />
              <Munition Name="heavy" DisplayName="Heavy" ChargeKg="lots" />
              <Munition Name="nameless" />
              <Gadget Name="gadget" />
            </Pack>
            """, "TestMod", [], [], null, null);

        Assert.Equal(["whole"], pack.Munitions.Select(m => m.Name));
        Assert.Collection(pack.Faults,
            f => Assert.Equal("TestMod: Munition 'coloured': unknown attribute 'Colour'", f),
            f => Assert.StartsWith("TestMod: Munition 'heavy': 'lots'", f),
            f => Assert.Equal("TestMod: Munition 'nameless': missing DisplayName", f),
            f => Assert.Equal("TestMod: Gadget 'gadget': unknown element", f));
    }
}
