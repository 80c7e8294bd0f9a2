/*
 * Element area that keeps the base layout and draws nothing itself.
 */
using Shared.Database;

namespace ESTW.Bedienplatz.View;

public class BerÜ : AbstractElementbereich
{
    public BerÜ(Bildschirm bildschirm, Record record) : base(bildschirm, record)
    {
    }

    protected override void InitializeElemente()
    {
    }
}
