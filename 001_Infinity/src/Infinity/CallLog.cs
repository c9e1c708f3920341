/*
 * Creates one shared call-log page on first use and adds it to the main form's pages. It then
 * loads the page and switches to it unless it is already showing.
 */
namespace Infinity
{
    public class CallLog
    {
        public static pCallLog pCallLog;

        public static void Show()
        {
            if ( pCallLog == null )
            {
                pCallLog = new pCallLog();
                InfinityForm.frmM.Pages.Add( pCallLog );
            }

            pCallLog.Load();
            if ( InfinityForm.frmM.CurPage == InfinityForm.frmM.PageID( "pCallLog" ) ) return;
            AControl.Owner.ShowPage( InfinityForm.frmM.PageID( "pCallLog" ), 0 );
        }
    }
}
