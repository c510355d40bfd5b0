/*
 * Tests how a decoy's signature changes over its life, how a dispenser queues and releases decoys
 * from its magazine, and how an order spreads over every dispenser of one kind on a craft.
 */
namespace KSArmory.Tests;

public sealed class DecoyTests
{
    [Fact]
    public void ASignatureRisesToItsPeakAndFadesOutOverItsLife()
    {
        var flare = new DecoyProfile { Name = "f", DisplayName = "F", Kind = DecoyKind.Flare, PeakSignature = 10, RiseSeconds = 1, LifeSeconds = 4 };
        // With rise 1 and life 4, the signature climbs to 10 at one second and then falls to 0 at
        // four seconds. At 2.5 s it is halfway down, giving 5. Negative ages give 0.
        Assert.Equal(5, flare.SignatureAt(0.5));
        Assert.Equal(10, flare.SignatureAt(1));
        Assert.Equal(5, flare.SignatureAt(2.5));
        Assert.Equal(0, flare.SignatureAt(4));
        Assert.Equal(0, flare.SignatureAt(-1));
        Assert.Equal(SeekerBand.Infrared, flare.Fools);
        Assert.Equal(SeekerBand.Radar, new DecoyProfile { Name = "c", DisplayName = "C", Kind = DecoyKind.Chaff }.Fools);
    }

    private static DispenserProfile Magazine(DecoyKind kind, int count, int salvo) =>
        new() { PartId = "d", DisplayName = "D", Kind = kind, Decoy = "f", Count = count, SalvoSize = salvo };

    [Fact]
    public void ASalvoGoesOutAtOnceThenAtTheIntervalAndNeverOverdrawsTheMagazine()
    {
        // The magazine holds five decoys. The first order of 4 queues all four, and the second is
        // capped at the one left.
        var dispenser = new Dispenser(Magazine(DecoyKind.Flare, 5, 2));
        Assert.Equal(4, dispenser.Queue(4));
        Assert.Equal(1, dispenser.Queue(4));
        // A salvo of two goes out at once and later decoys follow at the interval, so four have
        // gone after 0.76 s. A NaN step fires nothing, and one decoy stays both loaded and queued.
        Assert.Equal(3, dispenser.Update(0.6));
        Assert.Equal(0, dispenser.Update(0.05));
        Assert.Equal(1, dispenser.Update(0.11));
        Assert.Equal(0, dispenser.Update(double.NaN));
        Assert.Equal((1, 1), (dispenser.Remaining, dispenser.Queued));
    }

    [Fact]
    public void AnOrderGoesToEveryDispenserOfTheKindAndTheLoadIsSummed()
    {
        // The one-flare dispenser with salvo 0 still queues its flare, so the order queues 2 + 1.
        // Load sums what is left against magazine size: flares show 30 of 31, and the chaff is
        // untouched.
        Dispenser[] onCraft =
        [
            new(Magazine(DecoyKind.Flare, 30, 2)), new(Magazine(DecoyKind.Flare, 1, 0)), new(Magazine(DecoyKind.Chaff, 30, 4)),
        ];
        Assert.Equal(3, DispenseOrder.Request(onCraft, DecoyKind.Flare));
        Assert.Equal(1, onCraft[1].Update(0.01));
        Assert.Equal((30, 31), DispenseOrder.Load(onCraft, DecoyKind.Flare));
        Assert.Equal((30, 30), DispenseOrder.Load(onCraft, DecoyKind.Chaff));
    }
}
