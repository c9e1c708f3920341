/*
 * A softkey that lazily loads its skin image, frees it on Dispose, and opens the SMS screen when
 * triggered.
 */
using System;
using GapiDrawNet;

namespace Infinity
{
	public class sSMS : ASoftkey
	{
			public sSMS()
			{
					Name = "sSMS";
					Title = "SMS";
					Description = "Opens the sms browser";
			}

			public override void Dispose()
			{
					if (Image != null) {
							Image.Dispose();
							Image = null;
					}
			}

			public override void Load()
			{
					// Dispose nulls Image, so a later Load reloads it.
					if (Image == null)
							Image = ASkin.PNGFromFile("sSMS");
			}

			public override void Action()
			{
					SMS.Show();
			}
	}
}
