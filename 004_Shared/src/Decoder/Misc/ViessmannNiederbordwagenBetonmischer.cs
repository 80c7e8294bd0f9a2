/*
 * Empty class; lacking DecoderInterface, Tool.GetDecoderList never lists it.
 */
using Shared.Zentralen;

namespace Shared.Decoder.Misc
{
    public class ViessmannNiederbordwagenBetonmischer
    {
    }
}
