/*
 * Names the record type used to store the simulated CV values.
 */
namespace Shared.Zentralen.Dummy
{
  public class DatabaseTypes
  {
    public const string DummyCV = "DummyCV";
  }
}
