namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// 物料批次生成(ALLARIX/CreateItemLot): 条码可同时加入送货单 ASCode (ICSASNDETAIL; 其表无行号, ASRow 不存)
    /// </summary>
    public class CreateItemLotApp : LotAppBase
    {
        public int CreateItemLotNo(string POCode, string PORow, string ASCode, string ASRow, string keyValue, string WorkPoint, string IsEable)
        {
            return Create(false, POCode, PORow, keyValue, WorkPoint, IsEable, false, ASCode);
        }
    }
}
