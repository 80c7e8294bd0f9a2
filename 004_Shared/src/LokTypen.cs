/*
 * Text labels for four locomotive kinds, exposed as static string fields.
 */
namespace Shared
{
    public static class LokTypen
    {
        public static string Dampflok = "Dampflok";
        public static string ELok = "E-Lok";
        public static string DieselLok = "Diesel-Lok";
        public static string HybridLok = "HybridLok";
    }
}
