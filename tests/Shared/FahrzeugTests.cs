/*
 * Tests DCC long-address conversion and the calibration tables built from a locomotive's stored
 * measurement runs. The calibration test writes timed and coasting runs under keys the vehicle
 * generates, saves the record, loads the vehicle back through RollingstockHelper and reads speed,
 * km/h and coasting-distance tables from TrainHelper. It then removes runs and reloads to check
 * how gaps are filled.
 */
using Shared.TrainControl;
using Shared.TrainControl.RollingStock;
using Shared.Zentralen;
using Xunit;
using Db = Shared.Database.Database;
using Record = Shared.Database.Record;

namespace Tests.Shared
{
    [Collection("Database")]
    public class FahrzeugTests
    {
        [Fact]
        public void LongAddressGoesToCv17And18AndBack()
        {
            var (cv17, cv18) = DCCTool.AdresseToCv(128);
            // Long addresses put 192 plus the high byte in CV17 and the low byte in CV18, so 128
            // gives 192 and 128.
            Assert.Equal((17, 192, 18, 128), (cv17.CV, cv17.Value, cv18.CV, cv18.Value));
            (cv17, cv18) = DCCTool.AdresseToCv(10239);
            // 10239 is 0x27FF: 192 + 39 = 231, and 255.
            Assert.Equal((231, 255), (cv17.Value, cv18.Value));
            Assert.Equal(10239, DCCTool.CvToAdresse(cv17, cv18, false));
            // 196 is 192 + 4, and 4 x 256 + 210 = 1234.
            Assert.Equal(1234, DCCTool.CvToAdresse(new ConfigurationVariable(17, 196), new ConfigurationVariable(18, 210), false));
            // 127 is below the long range, so it is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => DCCTool.AdresseToCv(127));
            // CV17 without the long-address marker
            Assert.Equal(-1, DCCTool.CvToAdresse(new ConfigurationVariable(17, 4), new ConfigurationVariable(18, 210), false));
            // With the third argument true the same CVs give 1234 despite the missing marker.
            Assert.Equal(1234, DCCTool.CvToAdresse(new ConfigurationVariable(17, 4), new ConfigurationVariable(18, 210), true));
        }

        [Fact]
        public async Task CalibrationOfAStoredLocomotive()
        {
            using var db = new TestDatabase();
            var baureihe = new Record("Baureihe").SetValue("Name", "BR 218").SetValue(Locomotive.Hoechstgeschwindigkeit, 140);
            await Db.SaveRecord(baureihe);
            var lok = new Record("Lok", "218").SetValue("Baureihe", baureihe.Id);
            var messung = Locomotive.Create(lok, null);
            foreach (int stufe in messung.GetFahrstufenMessen())
            {
                foreach (bool vorwaerts in new[] { true, false })
                {
                    // 1000 mm at stufe * 10 mm/s forward, half that backward; one outlier per step
                    int zeit = 100_000 / stufe * (vorwaerts ? 1 : 2);
                    lok.SetValue(messung.GetEinmessenKeyValue(stufe, vorwaerts, "Laenge"), 1000);
                    for (int i = 1; i <= 5; i++)
                    {
                        // At step 20 forward each run takes 5000 ms except the third at 15000; the
                        // 200 mm/s below shows this run does not lower the speed.
                        lok.SetValue(messung.GetEinmessenKeyWiederholung(stufe, vorwaerts, i), i == 3 ? zeit * 3 : zeit);
                        lok.SetValue(messung.GetDurchrutschenKeyWiederholung(stufe, vorwaerts, i), 1000);
                    }
                }
            }
            messung.SetReferenzwertDurchrutschen(1, 1, true, 5);
            messung.SetReferenzwertDurchrutschen(1, 1, false, 6);
            messung.SetReferenzwertDurchrutschen(2, 11, true, 30);
            messung.SetReferenzwertDurchrutschen(2, 11, false, 31);
            await Db.SaveRecord(lok);

            // The vehicle is built from the saved record: address from its id, top speed from the
            // linked Baureihe.
            var vehicle = Assert.IsAssignableFrom<IPoweredRailVehicle>(await RollingstockHelper.GetVehicle("218"));
            Assert.Equal(218, vehicle.GetAdresse());
            Assert.Equal(140, vehicle.GetMaximumSpeed());
            // No Lok 219 is stored, so no vehicle is returned.
            Assert.Null(await RollingstockHelper.GetVehicle("219"));

            var mms = TrainHelper.GetFahrstufeToMmProSekunde(vehicle);
            // 1000 mm in 5000 ms forward and 10000 ms backward.
            Assert.Equal((200, 100), (mms[true][20], mms[false][20]));
            Assert.Equal(150, mms[true][15]);

            // 200 mm/s at 1:87 is 62.64 km/h
            Assert.Equal(63, TrainHelper.GetKmhToFahrstufe(vehicle, 87)[true][20]);
            // The reverse lookup of 63 km/h gives step 20, since 62.64 rounds to 63.
            Assert.Equal(20, TrainHelper.GetNaechsteFahrstufeByKmh(vehicle, 63, true, 87));

            // reference steps as entered; above them 575 mm less the 1000 ms at step 11 (110 mm/s)
            var weg = TrainHelper.GetFahrstufeDurchrutschWeg(vehicle);
            Assert.Equal((5, 6, 30, 31), (weg[true][1], weg[false][1], weg[true][11], weg[false][11]));
            Assert.Equal(465, weg[true][20]);
            // Backward, step 11 runs 55 mm/s, so 575 - 55 = 520.
            Assert.Equal(520, weg[false][20]);

            // Step 30 with no timed runs and unfinished coasting runs: no speed, and its coasting
            // distance comes from the steps beside it.
            for (int i = 1; i <= 5; i++)
                lok.RemoveValue(messung.GetEinmessenKeyWiederholung(30, true, i));
            lok.RemoveValue(messung.GetDurchrutschenKeyWiederholung(30, false, 5));
            // Saved and fetched again so the tables are rebuilt from the changed record.
            await Db.SaveRecord(lok);
            vehicle = Assert.IsAssignableFrom<IPoweredRailVehicle>(await RollingstockHelper.GetVehicle("218"));
            Assert.Equal(0, TrainHelper.GetFahrstufeToMmProSekunde(vehicle)[true][30]);
            Assert.Equal(465, TrainHelper.GetFahrstufeDurchrutschWeg(vehicle)[true][30]);
        }
    }
}
