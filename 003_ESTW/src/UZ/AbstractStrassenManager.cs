/*
 * Subclasses fill _strassen in Init and define GetKey; GetStrasse returns the stored element list
 * for a start/end pair, or null.
 */
using System.Collections.Generic;
using Shared.Database;

namespace ESTW.UZ;

public abstract class AbstractStrassenManager
{
    protected Dictionary<string, List<Record>> _strassen = new();

    public List<Record>? GetStrasse(string start, string ende)
    {
        return !_strassen.TryGetValue(GetKey(start, ende), out var strasse) ? null : strasse;
    }

    protected abstract void Init(string typ, string elementTyp, string separator);
    protected abstract string GetKey(string start, string ende);
}
