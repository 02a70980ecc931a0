/*
 * Public string constants for a WorkPoint value and the job user fields.
 */
namespace BrilaTro.FromERP
{
    public class ConstWorkPoint
    {

        public const string WorkPoint = "6000";
        public const string Muser = "job";
        public const string Musername = "job";
    }
}
