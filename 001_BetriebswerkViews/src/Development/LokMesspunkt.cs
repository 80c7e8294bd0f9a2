/*
 * Holds one measurement row for a speed step. Fahrstufe is the step, and each of the three
 * measured quantities has a nullable forward and reverse value, left null while not yet measured.
 */
namespace Betriebswerk.Views.Development
{
    public class LokMesspunkt
    {
        public int Fahrstufe { get; set; }
        public int? mmsvorwaerts { get; set; }
        public int? mmsrueckaerts { get; set; }
        public int? durchwurtschvorwaerts { get; set; }
        public int? durchwurtschrueckaerts { get; set; }
        public int? kmhvor { get; set; }
        public int? kmhrueck { get; set; }
    }
}
