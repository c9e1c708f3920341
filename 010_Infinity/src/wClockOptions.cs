/*
 * Options page for a clock widget. Load builds a layout label, preview image, layout drop-down,
 * date-pattern drop-down and weather checkbox, and Position stacks them in one scrolling sub-page.
 * Update must run after Load: it copies the owning clock's layout, date pattern and weather flag
 * into the controls. RightButton writes these values back, refreshes the owner, returns to the
 * last page and, outside edit mode, stores the current page's subpage. UnloadPage drops every
 * control, so Load has to run again before Position or Update.
 */
using GapiDrawNet;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Infinity
{
  public class wClockOptions : APage
  {
    private CLabel lblLayout;
    private CLabel lblDatePattern;
    private CImage imgLayout;
    private CDropDown drpLayout;
    private CDropDown drpDatePattern;
    private CCheckbox chkWeather;

    private wClock Owner;

    public ASubPage swClockOptions = new ASubPage();

    public wClockOptions()
    {
      Name = "wClockOptions";

      swClockOptions.Name = "swClockOptions";

      SubPages.Add(swClockOptions);

      imgLeftButton = SharedGraphics.DockCancel;
      imgRightButton = SharedGraphics.DockOK;
    }

    public override void Load()
    {
      // The Loaded flag makes repeated Load calls do nothing until UnloadPage resets it.
      if (swClockOptions.Loaded)
        return;

      lblLayout = new CLabel();
      lblLayout.Text = Translations[0];
      lblLayout.VAlign = TextVAlignment.Middle;

      imgLayout = new CImage();

      drpLayout = new CDropDown();
      drpLayout.Items.Add(new CDropDown.CDropDownItem("0", Translations[3]));
      drpLayout.Items.Add(new CDropDown.CDropDownItem("1", Translations[4]));
      drpLayout.SelectedIndexChanged += new CDropDown.SelectedIndexChangedHandler(drpLayout_SelectedIndexChanged);

      lblDatePattern = new CLabel();
      lblDatePattern.Text = Translations[2];
      lblDatePattern.VAlign = TextVAlignment.Middle;

      drpDatePattern = new CDropDown();

      string s = "";

      try
      {
        // Strips year tokens and edge separators from the culture's long date. For example, "dddd,
        // MMMM dd, yyyy" becomes "dddd, MMMM dd". Each item's name is the pattern; its display
        // text is today's date formatted with it.
        s = System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.LongDatePattern.Replace("y", "").Trim().Trim(new char[] { '-', ',', '.', '_', '/' }).Trim();
      }
      catch
      {
        s = "";
      }

      // Empty patterns are skipped, so the list can hold zero, one or two items. The two items are
      // identical when the pattern has no year.
      if (s.Length > 0)
        drpDatePattern.Items.Add(new CDropDown.CDropDownItem(s, DateTime.Now.ToString(s)));

      s = "";

      try
      {
        s = System.Threading.Thread.CurrentThread.CurrentUICulture.DateTimeFormat.LongDatePattern.Trim();
      }
      catch
      {
        s = "";
      }

      if (s.Length > 0)
        drpDatePattern.Items.Add(new CDropDown.CDropDownItem(s, DateTime.Now.ToString(s)));

      chkWeather = new CCheckbox();
      chkWeather.Text = Translations[1];

      swClockOptions.Loaded = true;

      Position();
    }

    void drpLayout_SelectedIndexChanged(object sender)
    {
      if (imgLayout == null)
        return;

      if (imgLayout.Image != null)
      {
        // The old preview is disposed before the next one is loaded.
        imgLayout.Image.Dispose();
        imgLayout.Image = null;
      }

      // Only indices 0 and 1 load a preview; any other index leaves the image empty.
      if (drpLayout.SelectedIndex == 0)
      {
        imgLayout.Width = 188;
        imgLayout.Height = 80;

        imgLayout.Image = ASkin.PNG8FromFile("wClock\\layout0\\preview");
      }
      else if (drpLayout.SelectedIndex == 1)
      {
        imgLayout.Width = 240;
        imgLayout.Height = 94;

        imgLayout.Image = ASkin.PNG8FromFile("wClock\\layout1\\preview");
      }

      // Layout is rerun because the preview's width, used for centring, has just changed.
      Position();
    }

    public void Update(wClock _Owner)
    {
      Owner = _Owner;

      swClockOptions.MouseMoveTopLeft = new Point(0, 0);

      drpLayout.SelectedIndex = Owner.LayoutID;

      int i = 0;

      int j = -1;

      // The stored pattern is matched by item name. Without a match, the current selection is
      // kept.
      foreach (CDropDown.CDropDownItem di in drpDatePattern.Items)
      {
        if (di.DName == Owner.DatePattern)
        {
          j = i;

          break;
        }

        i++;
      }

      if (j >= 0)
        drpDatePattern.SelectedIndex = j;

      chkWeather.Checked = Owner.ShowWeather;
    }

    public override void Position()
    {
      if (!swClockOptions.Loaded)
        return;

      swClockOptions.Movable.Clear();

      if (AScale.IsLandscape)
        swClockOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth - 60, AScale.FullHeight - ASkin.TaskbarHeight);
      else
        swClockOptions.MovableRect = new Rectangle(0, ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight - ASkin.TaskbarHeight - 44);

      // Landscape takes 60 px off the width, portrait 44 px off the height.
      int ctrlWidth = swClockOptions.MovableRect.Width;

      // Each control's Top comes from GetNextMovableY, so the order of Add calls sets the vertical
      // order.
      lblLayout.Rectangle = new Rectangle(7, swClockOptions.GetNextMovableY + 7, ctrlWidth - 14, 25);

      swClockOptions.Movable.Add(lblLayout);

      imgLayout.Top = swClockOptions.GetNextMovableY + 7;

      // Centres the preview: a width of 240 and an image of 188 give 120 − 94 = 26.
      imgLayout.Left = ctrlWidth / 2 - imgLayout.Width / 2;

      swClockOptions.Movable.Add(imgLayout);

      drpLayout.Rectangle = new Rectangle(21, swClockOptions.GetNextMovableY + 7, ctrlWidth - 42, 30);

      swClockOptions.Movable.Add(drpLayout);

      lblDatePattern.Rectangle = new Rectangle(7, swClockOptions.GetNextMovableY + 7, ctrlWidth - 14, 25);

      swClockOptions.Movable.Add(lblDatePattern);

      drpDatePattern.Rectangle = new Rectangle(21, swClockOptions.GetNextMovableY, ctrlWidth - 42, 30);

      swClockOptions.Movable.Add(drpDatePattern);

      chkWeather.Top = swClockOptions.GetNextMovableY + 7;

      chkWeather.Width = ctrlWidth;

      swClockOptions.Movable.Add(chkWeather);

      // A spacer after the last control marks the bottom of the movable content.
      swClockOptions.Movable.Add(new CSpacer(swClockOptions.GetNextMovableY));
    }

    public override void LeftButton()
    {
      AControl.Owner.ShowPage(InfinityForm.frmM.LastPage, true);
    }

    public override void RightButton()
    {
      Owner.LayoutID = drpLayout.SelectedIndex;

      // An index of −1 means nothing is selected, so the owner's pattern stays unchanged.
      if (drpDatePattern.SelectedIndex >= 0)
        Owner.DatePattern = drpDatePattern.SelectedItem;

      Owner.ShowWeather = chkWeather.Checked;

      Owner.Update();

      // The owner is updated before the page returns to the previous one.
      LeftButton();

      if (!APlugin.EditMode)
        InfinityForm.frmM.CurrentPage.StoreSubpage();
    }

    public override void UnloadPage()
    {
      if (swClockOptions != null)
        swClockOptions.Movable.Clear(true);

      swClockOptions.Loaded = false;

      lblLayout = null;

      lblDatePattern = null;

      imgLayout = null;

      drpLayout = null;

      drpDatePattern = null;

      chkWeather = null;
    }

    /// <summary>
    /// Shared, translated texts; this page reads indices 0 to 4.
    /// </summary>
    public static string[] Translations = new string[255];
  }
}
