namespace AlviZo.Application.SRM
{
    /// <summary>
    /// 物料批次生成(SRM/DHCreateItemLot)
    /// </summary>
    public class DHCreateItemLotApp : LotAppBase { }
}
