namespace AlviZo.Application.ALLARIX
{
    /// <summary>
    /// 物料批次生成(ALLARIX/CreateItemLot): 条码可同时挂到送货单(ASCode)行(ASRow)上
    /// </summary>
    public class CreateItemLotApp : LotAppBase
    {
        public int CreateItemLotNo(string POCode, string PORow, string ASCode, string ASRow, string keyValue, string WorkPoint, string IsEable)
        {
            return Create(false, POCode, PORow, keyValue, WorkPoint, IsEable, false, ASCode, ASRow);
        }
    }
}
