namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 物料批次生成(SRM/DXCreateItemLot)
    /// </summary>
    public class DXCreateItemLotApp : LotAppBase { }
}
