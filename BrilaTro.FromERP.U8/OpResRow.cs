/*
 * Immutable row holder for one operation-resource record: eight independently typed values set
 * once in the constructor and exposed only through get-only properties.
 */
namespace BrilaTro.FromERP.U8
{
    /// <summary>
    /// 工序资源的一行（LantaviaOpRes_Zenvotra）：工艺路线、产品、工序、资源、资源名称、资源用量、顺序、优先级
    /// </summary>
    public class OpResRow<T1, T2, T3, T4, T5, T6, T7, T8>
    {
        /// <summary>
        /// Arguments are stored in declaration order without any checks, so null values pass
        /// straight through to the properties.
        /// </summary>
        public OpResRow(T1 ROUTECODE, T2 ItemCode, T3 Opcode, T4 rescode, T5 resname, T6 TotalResUsage, T7 Sequence, T8 Priority)
        {
            this.ROUTECODE = ROUTECODE;
            this.ItemCode = ItemCode;
            this.Opcode = Opcode;
            this.rescode = rescode;
            this.resname = resname;
            this.TotalResUsage = TotalResUsage;
            this.Sequence = Sequence;
            this.Priority = Priority;
        }

        public T1 ROUTECODE { get; }

        public T2 ItemCode { get; }

        public T3 Opcode { get; }

        public T4 rescode { get; }

        public T5 resname { get; }

        public T6 TotalResUsage { get; }

        public T7 Sequence { get; }

        public T8 Priority { get; }
    }
}
