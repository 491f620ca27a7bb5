/*
 * Records attempts for one mobile number as a count, with a record id and an integer error field.
 */
namespace PrideTro
{
    public class IntentosRegistros
    {
        public string IntRegNumMovil { get; set; }

        public int IntRegCant { get; set; }

        public int ErrMessg { get; set; }
        public int IntRegId { get; set; }
    }
}
