/*
 * Record shell whose parent id is given, not parsed from id.
 */
namespace Shared.Database;

public class LazyRecord : Record
{
    public LazyRecord(string typ, string id, string parentId = "")
    {
        Typ = typ;
        Id = id;
        ParentId = parentId;
    }

}
