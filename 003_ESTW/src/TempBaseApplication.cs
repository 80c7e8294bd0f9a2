// TEMPORARY: stands in for Shared.BaseApplication until the Shared start lands in main; deleted then.
namespace Shared;

public class BaseApplication : System.Windows.Application
{
}
