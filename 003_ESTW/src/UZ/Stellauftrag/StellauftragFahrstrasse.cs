/*
 * Sets up a train route in three passes over its Bedienaufträge, which must all be
 * FahrstrassenBedienauftragInterface because each one is cast. The first pass puts flank
 * protection on points that only protect. For route points, tracks and crossings it records the
 * signal membership, start and target signal, and the unlocked route state. The second pass moves
 * every point whose Umgestellt state differs from the wanted position. The third pass locks tracks
 * and route points in list order, links neighbours through ElementDavor and ElementDanach, and
 * locks crossings that are already secured. It then hands the command to
 * FahrstrassenController.PruefeStellauftrag.
 */
using System.Net.Sockets;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Tool;
using ESTW.UZ.Bedienauftrag;
using ESTW.UZ.Controller;

namespace ESTW.UZ.Stellauftrag
{
    public class StellauftragFahrstrasse : AbstractStellauftrag, StellauftragInterface
    {
        public readonly string StartSignal;
        public readonly string ZielSignal;
        public readonly string DwegZielSignal;
        /// <summary>
        /// List order matters: the third pass chains elements in exactly this order.
        /// </summary>
        public readonly List<BedienauftragInterface> Bedienauftraege;

        public StellauftragFahrstrasse(
            NetworkStream senderStream,
            string befehl,
            string startSignal,
            string zielSignal,
            string dwegZielSignal,
            string identifikation,
            List<BedienauftragInterface> bedienauftraege
        )
            : base(senderStream, befehl, identifikation)
        {
            StartSignal = startSignal;
            ZielSignal = zielSignal;
            DwegZielSignal = dwegZielSignal;
            Bedienauftraege = bedienauftraege;
        }

        public override List<BedienauftragInterface> GetBedienauftraege()
        {
            return Bedienauftraege;
        }

        public async ValueTask Ausfuehren(UZRechner server, CancellationToken ct)
        {
            // Aktionen Elemente belegen
            foreach (BedienauftragInterface ba in Bedienauftraege)
            {
                FahrstrassenBedienauftragInterface bedienauftrag =
                    (FahrstrassenBedienauftragInterface)ba;
                // -1 marks a point that is not part of the route itself. A point without flank
                // protection gets 1 or 0 from Umstellen, and only the test option >= 0 reads it,
                // so either value leads to marking.
                int option = -1;

                if (bedienauftrag is WeicheStellen)
                {
                    if (((WeicheStellen)bedienauftrag).Flankenschutz)
                    {
                        Debug.WriteLine(
                            "Flankenschutz für " + bedienauftrag.GetElement().GetElementName(false)
                        );
                        FeldElementeManager.GetInstance()
                            .UpdateFeldelementZustand(
                                server.GetReceiverCollection(),
                                await bedienauftrag.GetElement().GetElementName(false),
                                "Flankenschutz",
                                true
                            );
                        // The element named in AuflöseElementFlankenschutz of the route record
                        // gets this point's name stored under FlankenschutzAuflösen; an empty name
                        // is passed on unchanged.
                        FeldElementeManager.GetInstance()
                            .UpdateFeldelementZustand(
                                server.GetReceiverCollection(),
                                bedienauftrag.GetFahrstrassenElement().GetTextValue(
                                    "AuflöseElementFlankenschutz",
                                    ""
                                ),
                                "FlankenschutzAuflösen",
                                await bedienauftrag.GetElement().GetElementName(false)
                            );
                    }
                    else
                        option =
                            ((WeicheStellen)bedienauftrag).Umstellen ? 1
                            : 0;
                }

                // Flank protection points fail this test, so they get neither the route signals
                // nor the unlocked state.
                if (
                    option >= 0
                    || bedienauftrag is GleisBelegen
                    || bedienauftrag is BüBelegen
                )
                {
                    FeldElementeManager.GetInstance()
                        .SetFeldelementZustand(
                            bedienauftrag.GetElement(),
                            "SignalZugehoerigkeit",
                            bedienauftrag.GetFahrstrassenElement().GetTextValue(
                                "SignalZugehoerigkeit",
                                ""
                            )
                        );

                    Debug.WriteLine(
                        "Belegen von " + bedienauftrag.GetElement().GetElementName(false)
                    );
                    // The route state is set to unlocked here and to locked in the third pass; a
                    // crossing stays unlocked if it is not yet secured, and
                    // BÜController.SetGesichert later locks tracks in exactly that state.
                    FahrstrassenManager
                        .GetInstance()
                        .SetFahrstrasseZustand(
                            bedienauftrag.GetElement(),
                            GleisStatus.FahrstrasseUnverschlossen
                        );
                    FeldElementeManager.GetInstance()
                        .SetFeldelementZustand(bedienauftrag.GetElement(), "StartSignal", StartSignal);
                    FeldElementeManager.GetInstance()
                        .SetFeldelementZustand(bedienauftrag.GetElement(), "ZielSignal", ZielSignal);
                }
            }

            // Weichen Stellen
            foreach (BedienauftragInterface ba in Bedienauftraege)
            {
                FahrstrassenBedienauftragInterface bedienauftrag =
                    (FahrstrassenBedienauftragInterface)ba;
                if (bedienauftrag is WeicheStellen)
                {
                    Debug.WriteLine(
                        "Umstellen von "
                            + bedienauftrag.GetElement().GetElementName(false)
                            + " "
                            + ((WeicheStellen)bedienauftrag).Umstellen
                    );
                    // If the point has no state record, the ?. yields null and the comparison is
                    // true, so the point is still switched.
                    if (
                        ((WeicheStellen)bedienauftrag).Umstellen
                        != FeldElementeManager
                            .GetInstance()
                            .GetFeldelementZustand(
                                await bedienauftrag.GetElement().GetElementName(false)
                            )
                            ?.GetBoolValue("Umgestellt", false)
                    )
                    {
                        // Thread.Sleep blocks the running thread for one second before each
                        // switch, so three points to move add three seconds.
                        Thread.Sleep(1000);
                        Debug.WriteLine(
                            "Umstellen von " + bedienauftrag.GetElement().GetElementName(false)
                        );

                        FeldElementeManager.GetInstance()
                            .UpdateFeldelementZustand(
                                server.GetReceiverCollection(),
                                await bedienauftrag.GetElement().GetElementName(false),
                                "Umgestellt",
                                ((WeicheStellen)bedienauftrag).Umstellen
                            );
                    }
                }
            }

            // Adds a further 750 ms pause between setting points and locking.
            Thread.Sleep(750);

            // Elemente Belegen
            string? lastelement = null;
            // Holds the name of the previously locked track or point in lastelement; for elements
            // A, B, C it sets B.ElementDavor to A and A.ElementDanach to B, then C.ElementDavor to
            // B and B.ElementDanach to C.
            foreach (BedienauftragInterface ba in Bedienauftraege)
            {
                FahrstrassenBedienauftragInterface bedienauftrag =
                    (FahrstrassenBedienauftragInterface)ba;
                if (
                    bedienauftrag is GleisBelegen
                    || (bedienauftrag is WeicheStellen && !((WeicheStellen)bedienauftrag).Flankenschutz)
                )
                {
                    Debug.WriteLine(
                        "Belegen von " + bedienauftrag.GetElement().GetElementName(false)
                    );

                    FahrstrassenManager
                        .GetInstance()
                        .SetFahrstrasseZustand(
                            bedienauftrag.GetElement(),
                            GleisStatus.FahrstrasseVerschlossen
                        );
                    // The first locked element gets no ElementDavor set here, and the last gets no
                    // ElementDanach.
                    if (lastelement != null)
                    {
                        FeldElementeManager.GetInstance()
                            .GetFeldelementZustand(
                                await bedienauftrag.GetElement().GetElementName(false)
                            )
                            .SetValue("ElementDavor", lastelement);
                        FeldElementeManager.GetInstance()
                            .GetFeldelementZustand(lastelement)
                            .SetValue("ElementDanach", await bedienauftrag.GetElement().GetElementName(false));
                    }
                    lastelement = await bedienauftrag.GetElement().GetElementName(false);
                }
                else if (
                    bedienauftrag is BüBelegen
                    && BÜController.GetInstance().IstGesichert(bedienauftrag.GetElement())
                )
                {
                    // Crossings are locked but not chained; a crossing that is not yet secured
                    // stays unlocked from the first pass.
                    FahrstrassenManager
                        .GetInstance()
                        .SetFahrstrasseZustand(
                            bedienauftrag.GetElement(),
                            GleisStatus.FahrstrasseVerschlossen
                        );
                }
            }

            // Runs only after all three passes have finished.
            FahrstrassenController.PruefeStellauftrag(this);
        }

        /// <summary>
        /// Compares by element name; returns true at the first match and false for an empty list.
        /// </summary>
        public async Task<bool> ContainsElement(string element)
        {
            foreach (BedienauftragInterface e in Bedienauftraege)
            {
                if (
                    await ((FahrstrassenBedienauftragInterface)e).GetElement().GetElementName(false)
                    == element
                )
                    return true;
            }

            return false;
        }
    }
}
