/*
 * Tests booking quantities into and out of storage places, moving them, in-house EAN-13 codes,
 * order need, the EAN lookup service and the stock list's place text. A booking is its own
 * Einlagerung record, linked from the item under "Einlagerung-" plus the place, so the tests
 * reload the item before each helper call.
 */
using System.Net;
using System.Net.Sockets;
using Betriebswerk.Views.Lager;
using Betriebswerk.Views.Lager.EANProvider;
using Shared.Settings;
using Xunit;
using Db = Shared.Database.Database;
using LazyRecord = Shared.Database.LazyRecord;
using Record = Shared.Database.Record;

namespace Tests.Betriebswerk
{
    [Collection("Database")]
    public class LagerTests
    {
        /// <summary>
        /// Fetches the stored state of the record by type and id, which every later helper call
        /// receives.
        /// </summary>
        private static async Task<Record> Reload(Record record) => await Db.LoadRecord(record.Typ, record.Id);

        /// <summary>
        /// Quantity booked at a place, or 0 when the item has no booking there.
        /// </summary>
        private static int Menge(Record gegenstand, string lagerort) =>
            gegenstand.GetRelationValue("Einlagerung-" + lagerort)?.GetNumberValue("Menge") ?? 0;

        [Fact]
        public async Task BookingsInAddUpAndBookingOutRefusesTooMuchAndDeletesTheBookingAtZero()
        {
            using var db = new TestDatabase();
            var schraube = new Record("Gegenstand").SetValue("EAN", "4000000000006");
            await Helper.GegenstandEinlagern(schraube, "Regal#4", 5);
            await Helper.GegenstandEinlagern(await Reload(schraube), "Regal#4", 3);

            var einlagerung = (await Reload(schraube)).GetRelationValue("Einlagerung-Regal#4");
            // 5 plus 3 gives 8 in one booking, which points back to the item by its id.
            Assert.Equal((8, schraube.Id), (einlagerung.GetNumberValue("Menge"), einlagerung.GetTextValue("Gegenstand")));

            // Taking 9 of 8 fails and leaves the quantity unchanged.
            Assert.False(await Helper.GegenstandAuslagern(await Reload(schraube), "Regal#4", 9));
            Assert.Equal(8, Menge(await Reload(schraube), "Regal#4"));

            Assert.True(await Helper.GegenstandAuslagern(await Reload(schraube), "Regal#4", 8));
            // Taking out the whole quantity deletes the booking record; with the third argument
            // the load returns null for it.
            Assert.Null(await Db.LoadRecord("Einlagerung", einlagerung.Id, true));
            // The item's link cell then reads as empty text.
            Assert.Equal("", (await Reload(schraube)).GetTextValue("Einlagerung-Regal#4"));
        }

        [Fact]
        public async Task UmlagernMovesTheQuantityAndMovesNothingWhenThePlaceHoldsLess()
        {
            using var db = new TestDatabase();
            var litze = new Record("Gegenstand");
            await Helper.GegenstandEinlagern(litze, "Regal#4", 5);

            // Only 5 are at Regal#4, so moving 6 fails and nothing moves.
            Assert.False(await Helper.GegenstandUmlagern(await Reload(litze), "Regal#4", "Box#7", 6));
            Assert.True(await Helper.GegenstandUmlagern(await Reload(litze), "Regal#4", "Box#7", 3));

            var umgelagert = await Reload(litze);
            Assert.Equal((2, 3), (Menge(umgelagert, "Regal#4"), Menge(umgelagert, "Box#7")));
        }

        [Fact]
        public void OwnEanCodesAreInHouseEan13WithTheirCheckDigit()
        {
            // Prefix 2, the number padded to twelve digits, then the check digit: 200000000688
            // weighs 2x1 + 6x3 + 8x1 + 8x3 = 52, and 10 - 2 gives 8.
            Assert.Equal("2000000006888", Helper.GenerateEan13(688));
            // A weighted sum that is already a multiple of 10 gives check digit 0, not 10.
            Assert.Equal("2000000000060", Helper.GenerateEan13(6));
        }

        [Fact]
        public void OrderNeedIsTheReservationNotCoveredByStockAndOrders()
        {
            static Record Material(int menge, int bestellt) =>
                new Record("Gegenstand").SetValue("Menge", menge).SetValue("Vorgemerkt", 10).SetValue("Bestellt", bestellt);

            // Need is reservation less stock less ordered: 10 - 2 - 3 = 5; with 8 in stock it
            // would be -1, shown as 0.
            Assert.Equal(5, new BestellenViewModel(Material(2, 3)).Bedarf);
            Assert.Equal(0, new BestellenViewModel(Material(8, 3)).Bedarf);
        }

        [Fact]
        public async Task EanProviderAsksTheServiceAtItsSettingsAddress()
        {
            using var db = new TestDatabase();
            // Port 0 lets the system pick a free port; the listener is stopped so the service can
            // take it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string prefix = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            using var service = EANService.Server.Start(prefix, new Dictionary<string, string> { ["4000000000013"] = "Weichenantrieb" });
            IniParser.SetValue(LagerModule.Settings_EANSeyfried, prefix + "seyfried?ean={ean}");

            Assert.Equal("Weichenantrieb", await new Seyfried().GetProductName("4000000000013"));
            // An EAN the service does not know gives null.
            Assert.Null(await new Seyfried().GetProductName("4000000000020"));
        }

        [Fact]
        public async Task StockListShowsThePlaceOfWorkshopAndShelfCompartmentBookings()
        {
            using var db = new TestDatabase();
            // The workshop booking as Material bestellen stores it, and a booking of a scanned compartment label.
            await Db.SaveRecord(new Record("Einlagerung").SetValue("Lagerort", new LazyRecord("Regal", "Werkstatt")));
            // The text after "#" becomes the shown place, "Regal - 4-3".
            await Helper.GegenstandEinlagern(new Record("Gegenstand"), "Regal#4-3", 2);

            var orte = (await Db.LoadRecords("Einlagerung")).Values
                .Select(record => new EinlagerungViewModel(record) { Lagerort = record.GetRelationValue("Lagerort") }.LagerortBeschreibung);

            // Sorted, so the order LoadRecords returns is not relied on.
            Assert.Equal(new[] { "Regal - 4-3", "Regal - Werkstatt" }, orte.Order());
        }
    }
}
