using Betriebswerk.Views.Development;
using Betriebswerk.Views.Loks.Tools;
using Shared.TrainControl;
using Shared.TrainControl.RollingStock;
using Xunit;
using Record = Shared.Database.Record;

namespace Tests.Betriebswerk
{
    public class ToolsTests
    {
        /// <summary>
        /// A measured vehicle: step n runs 2n mm/s over the 1000 mm track; the stopping runs leave
        /// a slide of about n mm (575 mm less the time at step 11, 22 mm/s).
        /// </summary>
        private static IPoweredRailVehicle GemesseneLok()
        {
            var lok = new Record("Lok", "218");
            var vehicle = Locomotive.Create(lok, null);
            foreach (int stufe in vehicle.GetFahrstufenMessen())
            {
                foreach (bool vorwaerts in new[] { true, false })
                {
                    lok.SetValue(vehicle.GetEinmessenKeyValue(stufe, vorwaerts, "Laenge"), 1000);
                    for (int i = 1; i <= 5; i++)
                    {
                        lok.SetValue(vehicle.GetEinmessenKeyWiederholung(stufe, vorwaerts, i), 500_000 / stufe);
                        lok.SetValue(vehicle.GetDurchrutschenKeyWiederholung(stufe, vorwaerts, i), (575 - stufe) * 1000 / 22);
                    }
                }
            }
            foreach (bool vorwaerts in new[] { true, false })
            {
                vehicle.SetReferenzwertDurchrutschen(1, 1, vorwaerts, 1);
                vehicle.SetReferenzwertDurchrutschen(2, 11, vorwaerts, 11);
            }
            return vehicle;
        }

        [Fact]
        public void ProbefahrtStopsTheGivenDistanceAfterTheSensor()
        {
            var vehicle = GemesseneLok();
            // as Probefahrt builds its controller from the measured tables
            var controller = new TrainController(TrainHelper.GetFahrstufeToMmProSekunde(vehicle),
                TrainHelper.GetFahrstufeDurchrutschWeg(vehicle), TrainHelper.GetKmhToFahrstufe(vehicle, 87), 20);
            // 60 km/h at 1:87 is 192 mm/s; steps 95 and 96 both give 60 km/h, the first wins
            Assert.Equal(95, controller.FindSpeedStepForKmh(60, true));

            controller.StopAfterDistance(60, 250, true);
            bool sensor = true;
            for (int tick = 0; tick < 200 && controller.GetState() != TrainControlState.Stopped; tick++)
            {
                controller.Update(0.1, sensor);
                sensor = false;
            }

            Assert.Equal(TrainControlState.Stopped, controller.GetState());
            Assert.Equal(0, controller.GetCurrentSpeedStep());
            // braking starts, slide included, within one tick's travel (19 mm) of the target
            Assert.InRange(controller.GetCurrentPositionMm(), 231, 269);
        }

        [Fact]
        public void StoppingDistanceRowAveragesTheRepetitionsFromOne()
        {
            // MessenBase and LokMesswerte number the repetitions from 1; Werte[0] is no run.
            var row = new DurchrutschwegRowViewModel();
            row.SetMesswert(1, 100);
            row.SetMesswert(2, 200);
            Assert.Equal((100, 200, 100, 150), (row.Niedrigster, row.Hoechster, row.Differenz, row.Durchschnitt));
        }
    }
}
