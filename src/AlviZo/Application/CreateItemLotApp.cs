namespace AlviZo.Application
{
    /// <summary>
    /// 物料批次生成(SRM/CreateItemLot)
    /// </summary>
    public class CreateItemLotApp : LotAppBase { }
}
