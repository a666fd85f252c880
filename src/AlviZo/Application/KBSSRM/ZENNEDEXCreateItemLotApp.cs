namespace AlviZo.Application.KBSSRM
{
    /// <summary>
    /// 物料批次生成(KBSSRM/CreateItemLot)
    /// </summary>
    public class ZENNEDEXCreateItemLotApp : LotAppBase { }
}
