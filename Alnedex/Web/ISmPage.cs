namespace Alnedex.Web
{
    /// <summary>
    /// Page convention: InitPage reads the request, DrawPage fills the page, BindData binds its data.
    /// </summary>
    public interface ISmPage
    {
        void BindData();
        void DrawPage();
        void InitPage();
    }
}
