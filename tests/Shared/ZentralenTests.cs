/*
 * Tests LocoNet messages for driving, functions, turnouts and CV programming, the CV-list merge,
 * and delayed sensor occupancy. The LocoNet tests drive TestStation, which keeps every sent
 * message in Gesendet and answers like a command station, so assertions compare exact bytes with
 * the checksum built by Nachricht. The sensor test feeds reports into SensorenManager and checks
 * the delayed status and what its listener receives.
 */
using Shared.Zentralen;
using Shared.Zentralen.Uhlenbrock;
using Xunit;
using Record = Shared.Database.Record;
using ZTool = Shared.Zentralen.Tool;

namespace Tests.Shared
{
    [Collection("Database")]
    public class ZentralenTests
    {
        /// <summary>
        /// Appends the inverted XOR of all bytes, so expected messages are written without their
        /// checksum.
        /// </summary>
        private static byte[] Nachricht(params byte[] bytes) => bytes.Append(TestStation.Pruefsumme(bytes)).ToArray();

        [Fact]
        public async Task LocoNetMessagesForSpeedDirectionFunctionsAndTurnouts()
        {
            var station = new TestStation();

            await station.SetTrainSpeed(3, 50);
            // The first call asks for the slot of address 3; TestStation answers with slot 5,
            // which the next message uses.
            Assert.Equal(Nachricht(0xBF, 0x00, 0x03), station.Gesendet[0]);
            // OPC_WR_SL_DATA to slot 5: in use with 128 steps, speed step n as n + 1, forward (DIR clear)
            Assert.Equal(Nachricht(0xEF, 0x0E, 0x05, 0x33, 0x03, 51, 0x00, 0x07, 0x00, 0x00, 0x00, 0x00, 0x00), station.Gesendet[1]);

            await station.SetTrainDirection(3, false);
            // Reverse sets the direction bit 0x20 in the DIRF byte.
            Assert.Equal(0x20, station.Gesendet[2][6]);
            await station.SetTrainFunction(3, 0, true);
            await station.SetTrainFunction(3, 6, true);
            // The fifth message, after both function calls, still holds the reverse direction and
            // F0, so slot state is kept between calls.
            var letzte = station.Gesendet[4];
            // DIRF: reverse + F0; SS2 untouched; SND: F6
            Assert.Equal(new byte[] { 0x30, 0x00, 0x02 }, new[] { letzte[6], letzte[8], letzte[10] });
            // The last byte is the checksum of the 13 before it.
            Assert.Equal(Nachricht(letzte.Take(13).ToArray()), letzte);

            // OPC_SW_REQ: address - 1 in SW1 and the low bits of SW2, DIR 0x20 = closed, ON 0x10
            station.SwitchTurnout(20, true);
            station.SwitchTurnout(200, false);
            await Task.Delay(300);
            // Address 200 becomes 199: 0x47 in SW1 and 1 in SW2's low bits; thrown leaves DIR
            // clear, so with ON it is 0x11.
            Assert.Equal(new[] { Nachricht(0xB0, 0x13, 0x30), Nachricht(0xB0, 0x47, 0x11) }, station.Gesendet.Skip(5).Take(2));
            // After the delay each switch message is followed by the same one with ON cleared.
            Assert.Contains(Nachricht(0xB0, 0x13, 0x20), station.Gesendet);
            Assert.Contains(Nachricht(0xB0, 0x47, 0x01), station.Gesendet);
        }

        [Fact]
        public async Task CvsAreReadAndWrittenThroughTheProgrammerSlot()
        {
            var station = new TestStation();
            station.Cvs[8] = 151;

            Assert.Equal(151, (await station.ReadCV(8)).Value);
            // CV 8 is sent as 7; command byte 0x28 has bit 0x40 clear, which TestStation takes as
            // a read.
            Assert.Equal(Nachricht(0xEF, 0x0E, 0x7C, 0x28, 0, 0, 0, 0, 0x00, 0x07, 0, 0, 0), station.Gesendet[0]);

            Assert.True(await station.WriteCV(new ConfigurationVariable(300, 200)));
            Assert.Equal(200, station.Cvs[300]);
            Assert.Equal(200, (await station.ReadCV(300)).Value);
            // CV 17 is not in Cvs, so the station answers with status 1 and the read fails.
            await Assert.ThrowsAnyAsync<Exception>(() => station.ReadCV(17));
        }

        [Fact]
        public void CvSetSetsAndClearsRegisterBitsAndKeepsTheOthers()
        {
            var werte = new global::Shared.Decoder.ESU.LokSound5().WriteValues();
            // Clears bit 2 of CV29 on top of the decoder's write values.
            werte.Add(new RegisterValue(29, 2, false));
            var gelesen = new Dictionary<int, ConfigurationVariable> { [29] = new ConfigurationVariable(29, 0b0100_0110) };

            var programm = ZTool.ConvertCVList(werte, gelesen);

            // bits 1, 3, 4 set, bit 2 cleared, bit 6 kept
            Assert.Equal(0b0101_1010, programm[29].Value);
            Assert.Equal(131, programm[28].Value);
            Assert.Equal(10, programm.Count);
        }

        [Fact]
        public async Task SensorIsOccupiedAfterTheShortDelayAndFreeOnlyAfterTheLongOne()
        {
            IZentrale station = IBCOM.Create(new Record("Zentrale"));
            // A fresh sensor name keeps state from other runs out of this one.
            string sensor = Guid.NewGuid().ToString();
            var meldungen = new List<bool>();
            SensorenManager.AddListener(station, sensor, (z, s, belegt) => meldungen.Add(belegt));

            SensorenManager.SensorMeldung(station, sensor, false);
            // A free report is passed to the listener at once.
            Assert.Equal(new[] { false }, meldungen);

            SensorenManager.SensorMeldung(station, sensor, true);
            // Occupied shows only after BelegtDelay has passed.
            Assert.False(SensorenManager.GetSensorStatus(station, sensor));
            await Task.Delay(SensorenManager.BelegtDelay + 200);
            Assert.True(SensorenManager.GetSensorStatus(station, sensor));

            // a gap shorter than the long delay is bridged
            SensorenManager.SensorMeldung(station, sensor, false);
            await Task.Delay(500);
            SensorenManager.SensorMeldung(station, sensor, true);
            SensorenManager.SensorMeldung(station, sensor, false);
            await Task.Delay(SensorenManager.FreiDelay - 500);
            // The free delay counts from the last free report, so it has not run out yet.
            Assert.True(SensorenManager.GetSensorStatus(station, sensor));
            await Task.Delay(800);
            Assert.False(SensorenManager.GetSensorStatus(station, sensor));
            // The bridged gap adds no reports: one false, one true, one false.
            Assert.Equal(new[] { false, true, false }, meldungen);
        }
    }
}
