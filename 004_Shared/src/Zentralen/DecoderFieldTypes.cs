/*
 * Predefined decoder field descriptors, each a shared static instance with an identifier and a
 * German display label.
 */
namespace Shared.Zentralen
{
    public class DecoderFieldTypes
    {
        public DecoderFieldTypes()
        {
        }

        public static readonly DecoderField MaxSpeed = new("MaxSpeed", "Höchstgeschwindigkeit");
        public static readonly DecoderField SoundVolume = new("SoundVolume", "Lautstärke");
        public static readonly DecoderField ReverseDirection = new("ReverseDirection", "Umgekehrte Fahrtrichtung");
    }
}
