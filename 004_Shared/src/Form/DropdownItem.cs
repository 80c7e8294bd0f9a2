/*
 * Pairs a stored value with the text a list shows via ToString.
 */
namespace Shared.Form
{
    public class DropdownItem
    {
        public string Value { get; set; }
        public string DisplayName { get; set; }
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
