namespace AlviZo.Code
{
    /// <summary>
    /// 同 AlviZo.Web.PrintFunction
    /// </summary>
    public static class PrintFunction
    {
        public static string EnBase64(string path)
        {
            return AlviZo.Web.PrintFunction.EnBase64(path);
        }
    }
}
