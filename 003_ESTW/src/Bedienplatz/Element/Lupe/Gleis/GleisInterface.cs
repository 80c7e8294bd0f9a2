/*
 * Contract for a track element on a Lupe. It exposes its record and rotation and takes status,
 * lock text and selection. It works out its neighbouring track elements and its entry and exit
 * coordinates, which may be missing, and returns its name asynchronously. Status and lock text
 * each come as a Set and an Apply method.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ESTW.Bedienplatz.Element.Status;
using Shared.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    public interface GleisInterface
    {
        int GetRotation();
        Record GetRecord();
        
        void SetStatus(GleisStatus status, int option = 0);
        void SetGesperrt(string sperrtext);

        void UpdateNachbarn(bool debug = false);
        void ResetNachbarn(bool debug = false);
        void UpdateKoordinaten(bool debug = false);

        (int? x, int? y) GetKoordinatenEingang();
        (int? x, int? y) GetKoordinatenAusgang();

        List<GleisInterface> GetNachbarn(List<GleisInterface>? tmp = null, bool fuerMarkierung = false);
        Task<string> GetElementName(bool useIdWhenEmpty = false);

        void ApplyAusgewaehlt(AuswahlStatus auswahlStatus);
        void ApplyStatus(GleisStatus status);
        void ApplyGesperrt(string sperrtext);
    }
}
