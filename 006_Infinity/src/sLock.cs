/*
 * Softkey that locks the device, loading its image only when absent and releasing it on dispose.
 */
using System;

namespace Infinity
{
	public class sLock: ASoftkey
	{
		public sLock()
		{
			Name = "sLock";
			Title = "Lock device";
			Description = "Activate the screen lock";
		}

		public override void Dispose()
		{
			if(Image != null)
			{
				Image.Dispose();
				// Nulling the field lets a later Load read the image again.
				Image = null;
			}
		}

		public override void Load()
		{
			if(Image == null)
			{
				Image = ASkin.PNGFromFile("sLock");
			}
		}

		public override void Action()
		{
			// Locking is delegated to AControl.Owner.
			AControl.Owner.Lock();
		}
	}
}
