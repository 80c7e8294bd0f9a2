/*
 * Checks whether the signal-setting and track-reserving orders can run against a given field
 * element state. Each case builds a FeldElementZustand record holding only the listed values and
 * calls IstAusfuehrbar; an empty state passes both checks.
 */
using ESTW.Bedienplatz.Element.Status;
using ESTW.UZ.Bedienauftrag;
using Xunit;
using Record = Shared.Database.Record;

namespace Tests.ESTW
{
    /// <summary>
    /// The checks the UZ makes on each element before it reserves a route (EingabeWarteschlange).
    /// </summary>
    public class BedienauftragTests
    {
        /// <summary>
        /// Integers are stored as numbers and every other value is cast to string, so only int and
        /// string may be passed.
        /// </summary>
        private static Record Zustand(params (string Key, object Value)[] werte)
        {
            var zustand = new Record("FeldElementZustand");
            foreach (var (key, value) in werte) _ = value is int i ? zustand.SetValue(key, i) : zustand.SetValue(key, (string)value);
            return zustand;
        }

        [Fact]
        public void SignalCanBeSetFromHaltOrWithoutAspectButNotAtFahrtOrWhenReserved()
        {
            var signal = new Signalstellen(new Record("FahrstrasseElement"), null);

            Assert.True(signal.IstAusfuehrbar(Zustand()));
            Assert.True(signal.IstAusfuehrbar(Zustand(("HauptSignalbild", (int)SignalStatus.Halt))));
            Assert.False(signal.IstAusfuehrbar(Zustand(("HauptSignalbild", (int)SignalStatus.Fahrt))));
            // Any reservation blocks setting, even without a Fahrt aspect.
            Assert.False(signal.IstAusfuehrbar(Zustand(("ReserviertAuftrag", "10F2.10F4"))));
        }

        [Fact]
        public void TrackCanBeTakenWhenFreeUnknownOrOfTheSameSignal()
        {
            var element = new Record("FahrstrasseElement");
            element.SetValue("SignalZugehoerigkeit", "10F2");
            // The element belongs to signal 10F2, which the state's SignalZugehoerigkeit is
            // compared with.
            var gleis = new GleisBelegen(element, null);

            Assert.True(gleis.IstAusfuehrbar(Zustand()));
            Assert.True(gleis.IstAusfuehrbar(Zustand(("FahrtrasseZustand", (int)GleisStatus.Frei))));
            Assert.False(gleis.IstAusfuehrbar(Zustand(("FahrtrasseZustand", (int)GleisStatus.Belegt))));
            // A route locked for another signal blocks the track; the same lock for 10F2 in the
            // next line does not.
            Assert.False(gleis.IstAusfuehrbar(Zustand(("FahrtrasseZustand", (int)GleisStatus.FahrstrasseVerschlossen), ("SignalZugehoerigkeit", "10F6"))));
            Assert.True(gleis.IstAusfuehrbar(Zustand(("FahrtrasseZustand", (int)GleisStatus.FahrstrasseVerschlossen), ("SignalZugehoerigkeit", "10F2"))));
        }
    }
}
