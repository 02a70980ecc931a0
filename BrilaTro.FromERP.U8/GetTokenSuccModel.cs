namespace BrilaTro.FromERP.U8
{
    public class GetTokenSuccModel
    {
        public string msg { get; set; }

        public int code { get; set; }

        public string msgShowType { get; set; }

        public bool status { get; set; }

        public string token{ get; set; }
    }
}
