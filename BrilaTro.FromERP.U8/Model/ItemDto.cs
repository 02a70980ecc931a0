using System;

namespace BrilaTro.FromERP.U8.Model
{
    public class ItemDto
    {
        /// <summary>
        /// 产品编码 Item_Code
        /// </summary>
        public string ItemCode { get; set; }

        /// <summary>
        /// 产品名称 ItemName
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 产品规格
        /// </summary>
        public string ItemStd { get; set; }

        /// <summary>
        /// 物品描述
        /// </summary>
        public string ItemDesc { get; set; }

        /// <summary>
        /// cas号  item_DenaturantDesc
        /// </summary>
        public string ItemCasNo { get; set; }

        /// <summary>
        /// 分子式  ItemModel 
        /// </summary>
        public string ItemMolecularFormula { get; set; }

        /// <summary>
        /// 产品类别  ItemAttr
        /// </summary>
        public string ItemAttribute { get; set; }

        /// <summary>
        /// 产品型号 通过产品类别关联出来
        /// </summary>
        public string ItemMainCategoryCode { get; set; }

        /// <summary>
        /// 产品级次  ItemAbc
        /// </summary>
        public string ItemUnit { get; set; }

        /// <summary>
        /// 产品型号
        /// </summary>
        public string Itemmodel { get; set; }

        /// <summary>
        /// 毛重    Gr
        /// </summary>
        public string GR { get; set; }

        /// <summary>
        /// 实测方式  Sgfs
        /// </summary>
        public string SGFS { get; set; }

        /// <summary>
        /// 投产方式  PurchasingMethod
        /// </summary>
        public string TGFS { get; set; }

        /// <summary>
        /// 外购代码 除脂率
        /// </summary>
        public string WG { get; set; }

        /// <summary>
        /// 镍含量
        /// </summary>
        public string NI { get; set; }

        /// <summary>
        /// 镁含量
        /// </summary>
        public string MA { get; set; }

        /// <summary>
        /// 常用乳化剂 common_emul
        /// </summary>
        public string Other { get; set; }


        public DateTime Mtime { get; set; }

        /// <summary>
        /// 保质期自定义
        /// </summary>
        public string Free1 { get; set; }

        /// <summary>
        /// 包装规格自定义
        /// </summary>
        public string Free2 { get; set; }

        /// <summary>
        /// ph
        /// </summary>
        public string Free3 { get; set; }

        /// <summary>
        /// 主料副料分类
        /// </summary>
        public string Free4 { get; set; }
    }
}
