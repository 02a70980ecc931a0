namespace BrilaTro.FromERP.U8
{
    public class GetTokenErrModel
    {
        public string msg { get; set; }

        public int code { get; set; }

        public string msgShowType { get; set; }

        public bool status{ get; set; }
    }
}
