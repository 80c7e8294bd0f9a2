/*
 * Extends the track contract with switch setters for flank protection, switched position and
 * switching lock.
 */
namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    public interface WeicheInterface : GleisInterface
    {
        void SetFlankenschutz(bool flankenschutz);

        void SetUmgestellt(bool umgestellt);

        void SetUmstellenGesperrt(bool gesperrt);
    }
}
