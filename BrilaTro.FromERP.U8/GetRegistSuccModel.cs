namespace BrilaTro.FromERP.U8
{
    public class GetRegistSuccModel
    {
        public string msg { get; set; }

        public int code { get; set; }

        public string msgShowType { get; set; }

        public string secrit { get; set; }

        public string secret { get; set; }

        public string spk { get; set; }

        public bool status { get; set; }
    }
}
