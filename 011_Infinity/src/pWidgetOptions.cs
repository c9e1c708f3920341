using System;
using System.Drawing;
using System.Drawing.Imaging;
using GapiDrawNet;

namespace Infinity
{
	public class WidgetOptions
	{
		private static pWidgetOptions pOpt;

		public static void Show(APlugin Owner)
		{
			if (pOpt == null)
			{
				pOpt = new pWidgetOptions();
				if(!InfinityForm.frmM.Pages.Contains(pOpt))
					InfinityForm.frmM.Pages.Add(pOpt);
			}
			pOpt.Show(Owner);
		}

		
	}

	public class pWidgetOptions : APage
	{			
		private CLabel lblPosition;
		private CLabel lblLeft;
		private CLabel lblTop;
		private CLabel lblSize;
		private CLabel lblWidth;
		private CLabel lblHeight;
		private CNumeric nmrLeft;
		private CNumeric nmrTop;
		private CNumeric nmrWidth;
		private CNumeric nmrHeight;
		private CIconButton btnWidgetOptions;
		private CSpacer Spacer;
		private CButton btnGeneral;

        public ASubPage sWidgetOptions = new ASubPage();
		private APlugin Owner;

		bool IsLoading;

        public pWidgetOptions()
        {
            Name = "pWidgetOptions";
            sWidgetOptions.Name = "sWidgetOptions";
            SubPages.Add(sWidgetOptions);
            imgLeftButton = SharedGraphics.DockCancel;
            imgRightButton = SharedGraphics.DockOK;
        }

		public override void UnloadPage()
		{
			if(sWidgetOptions != null)
			{
				sWidgetOptions.Movable.Clear(true);
				sWidgetOptions.Loaded = false;
			}
		}

		

		public override void Load()
		{
			if (sWidgetOptions.Loaded == true)
			{
				Position();
				return;
			}

			if (btnWidgetOptions == null)
			{
				btnWidgetOptions = new CIconButton();
				btnWidgetOptions.Text = Variables.Languages[77];
				btnWidgetOptions.MouseUp+=new MouseUpHandler(btnWidgetOptions_MouseUp);
			}
			btnWidgetOptions.Icon = ASkin.PNGFromFile("desktop\\widgetoptions");

			if (btnGeneral == null)
			{
				btnGeneral = new CButton();
				btnGeneral.Text = Variables.Languages[78];
				btnGeneral.HAlign = TextHAlignment.Left;
				btnGeneral.Color = ASkin.ForeColor2;
			}

			using (GapiRgbaSurface image = ASkin.PNGFromFile("desktop\\bar"))
			{
				btnGeneral.CachedImage = new GapiSurface(AScale.Scale(240), AScale.Scale(30));
				btnGeneral.CachedImage.FillRect(ASkin.BGColor);
				if(image != null)
					btnGeneral.CachedImage.AlphaBlt(image);
			}

			using (GapiRgbaSurface image = ASkin.PNGFromFile("desktop\\bar_p"))
			{
				btnGeneral.CachedImagePressed = new GapiSurface(AScale.Scale(240), AScale.Scale(30));
				btnGeneral.CachedImagePressed.FillRect(ASkin.BGColor);
				if(image != null)
					btnGeneral.CachedImagePressed.AlphaBlt(image);
			}
			
			if(lblPosition == null)
			{
				lblPosition = new CLabel();
				lblPosition.Font = new Font("Tahoma",10,FontStyle.Bold);
				lblPosition.Text = Variables.Languages[71];
				lblPosition.VAlign = TextVAlignment.Middle;
			}

			if(lblLeft == null)
			{
				lblLeft = new CLabel();
				lblLeft.Text = Variables.Languages[72];
				lblLeft.VAlign = TextVAlignment.Middle;
			}
			if(nmrLeft == null)
			{
				nmrLeft = new CNumeric();
				nmrLeft.MinValue = 0;
				nmrLeft.Step = AScale.Ratio;

				nmrLeft.ValueChanged +=new ValueChangedHandler(nmrSizePosition_ValueChanged);
			}


			if(lblTop == null)
			{
				lblTop = new CLabel();
				lblTop.Text = Variables.Languages[73];
				lblTop.VAlign = TextVAlignment.Middle;
			}
			if(nmrTop == null)
			{
				nmrTop = new CNumeric();
				nmrTop.MinValue = InfinityForm.frmM.CurrentSubpage.DMovableRect.Top;
				nmrTop.Step = AScale.Ratio;

				nmrTop.ValueChanged +=new ValueChangedHandler(nmrSizePosition_ValueChanged);
			}

			if(lblSize == null)
			{
				lblSize = new CLabel();
				lblSize.Font = new Font("Tahoma",10,FontStyle.Bold);
				lblSize.Text = Variables.Languages[74];
				lblSize.VAlign = TextVAlignment.Middle;
			}

			if(lblWidth == null)
			{
				lblWidth = new CLabel();
				lblWidth.Text = Variables.Languages[75];
				lblWidth.VAlign = TextVAlignment.Middle;
			}
			if(nmrWidth == null)
			{
				nmrWidth = new CNumeric();
				nmrWidth.MinValue = AScale.Scale(1);
				nmrWidth.MaxValue = AScale.DFullWidth;
				nmrWidth.Step = AScale.Ratio;

				nmrWidth.ValueChanged +=new ValueChangedHandler(nmrSizePosition_ValueChanged);
			}


			if(lblHeight == null)
			{
				lblHeight = new CLabel();
				lblHeight.Text = Variables.Languages[76];
				lblHeight.VAlign = TextVAlignment.Middle;
			}
			if(nmrHeight == null)
			{
				nmrHeight = new CNumeric();
				nmrHeight.MinValue = AScale.Scale(1);
				nmrHeight.MaxValue = InfinityForm.frmM.CurrentSubpage.DMovableRect.Height;
				nmrHeight.Step = AScale.Ratio;

				nmrHeight.ValueChanged +=new ValueChangedHandler(nmrSizePosition_ValueChanged);
			}

			if(Spacer == null)
				Spacer = new CSpacer();

			sWidgetOptions.Loaded = true;
		}

		private void btnWidgetOptions_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e, bool Movable)
		{
			Owner.ShowOptions();
		}

		private void nmrSizePosition_ValueChanged(object sender)
		{
			if(IsLoading == true)
				return;

			ASubPage SP = InfinityForm.frmM.CurrentSubpage;
			nmrLeft.MaxValue = AScale.DFullWidth - nmrWidth.Value;
			nmrTop.MaxValue = SP.DMovableRect.Bottom - nmrHeight.Value;

			if(sender == nmrWidth || sender == nmrHeight)
			{
				AControl.Owner.Invalidate(nmrLeft.SRectangle(SP.MouseMoveTopLeft));
				AControl.Owner.Invalidate(nmrTop.SRectangle(SP.MouseMoveTopLeft));
			}
		}

		public void Show(APlugin _Owner)
		{
			IsLoading = true;
			this.Load();
			Owner = _Owner;
			sWidgetOptions.MouseMoveTopLeft = new Point(0,0);
			
			nmrLeft.MaxValue = AScale.DFullWidth - Owner.DWidth;
			nmrTop.MaxValue = InfinityForm.frmM.CurrentSubpage.DMovableRect.Bottom - Owner.DHeight;

			nmrHeight.Value = Owner.DHeight;
			nmrWidth.Value = Owner.DWidth;
			nmrTop.Value = Owner.DTop;
			nmrLeft.Value = Owner.DLeft;
			IsLoading = false;
			AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pWidgetOptions"), 0, true);
		}

		public override void Position()
		{	
			if(sWidgetOptions.Loaded == false)
				return;

			sWidgetOptions.Movable.Clear(false);

			if(AScale.IsLandscape == true)
				sWidgetOptions.MovableRect = new Rectangle(0,ASkin.TaskbarHeight, AScale.FullWidth-60, AScale.FullHeight - ASkin.TaskbarHeight);
			else
				sWidgetOptions.MovableRect = new Rectangle(0,ASkin.TaskbarHeight, AScale.FullWidth, AScale.FullHeight-ASkin.TaskbarHeight-44);
			
			int w = sWidgetOptions.MovableRect.Width;

			//Display the widget's options, if there are any
			if(Owner != null && Owner.WidgetHasOptions)
			{
				btnWidgetOptions.Rectangle = new Rectangle(w/2-120, (sWidgetOptions.GetNextMovableY+5), 240, 50);
				sWidgetOptions.Movable.Add(btnWidgetOptions);

				btnGeneral.Rectangle = new Rectangle(0, (sWidgetOptions.GetNextMovableY+15), AScale.DFullWidth, 30);
				sWidgetOptions.Movable.Add(btnGeneral);
			}

			lblPosition.Rectangle = new Rectangle(7, (sWidgetOptions.GetNextMovableY), w-14, 25);
			sWidgetOptions.Movable.Add(lblPosition);
			lblLeft.Rectangle = new Rectangle(14, (sWidgetOptions.GetNextMovableY), w-28, 25);
			sWidgetOptions.Movable.Add(lblLeft);
			nmrLeft.Rectangle = new Rectangle(w/2-63, (sWidgetOptions.GetNextMovableY), 126, 40);

			sWidgetOptions.Movable.Add(nmrLeft);
			lblTop.Rectangle = new Rectangle(14, (sWidgetOptions.GetNextMovableY), AScale.FullWidth-28, 25);
			sWidgetOptions.Movable.Add(lblTop);
			nmrTop.Rectangle = new Rectangle(w/2-63, (sWidgetOptions.GetNextMovableY), 126, 40);
			sWidgetOptions.Movable.Add(nmrTop);

			lblSize.Rectangle = new Rectangle(7, (sWidgetOptions.GetNextMovableY), w-14, 25);
			sWidgetOptions.Movable.Add(lblSize);
			lblWidth.Rectangle = new Rectangle(14, (sWidgetOptions.GetNextMovableY), w-28, 25);
			sWidgetOptions.Movable.Add(lblWidth);
			nmrWidth.Rectangle = new Rectangle(w/2-63, (sWidgetOptions.GetNextMovableY), 126, 40);

			sWidgetOptions.Movable.Add(nmrWidth);
			lblHeight.Rectangle = new Rectangle(14, (sWidgetOptions.GetNextMovableY), w-28, 25);
			sWidgetOptions.Movable.Add(lblHeight);
			nmrHeight.Rectangle = new Rectangle(w/2-63, (sWidgetOptions.GetNextMovableY), 126, 40);
			sWidgetOptions.Movable.Add(nmrHeight);

			Spacer.Rectangle = new Rectangle(0, (sWidgetOptions.GetNextMovableY), 1, 30);
			sWidgetOptions.Movable.Add(Spacer);
		}

		public override void LeftButton()
		{
			AControl.Owner.ShowPage(InfinityForm.frmM.LastPage, true);
		}

		public override void RightButton()
		{
			//Set new Values
			Owner.DLeft = nmrLeft.Value;
			Owner.DTop = nmrTop.Value;
			Owner.DHeight = nmrHeight.Value;
			Owner.DWidth = nmrWidth.Value;
			
			LeftButton();
			if(APlugin.EditMode == false)
				InfinityForm.frmM.CurrentPage.StoreSubpage();
		}
	}
}
