/*
 * Pairs a CV number with a changeable value and its field description.
 */
namespace Shared.Zentralen
{
    public interface DecoderValueInterface 
    {

        int GetCV();
        int GetValue();
        void SetValue(int value);
        DecoderField GetField();
    }
}
