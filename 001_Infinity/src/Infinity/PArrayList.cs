/*
 * Keeps APage references packed from index 0 in an array ended by the first null, growing it by
 * ten slots when Count reaches Length - 1 so a null always follows the last page.
 */
using System;
using System.Collections.Generic;

namespace Infinity
{
    public class PArrayList
    {
		static void ResizeArray(ref APage[] a, int newSize)
		{
			APage[] scratch = new APage[newSize];
			a.CopyTo(scratch, 0);
			a = scratch;
		}

		public APage[] List = new APage[10]; //pre-alloc 10 controls
		public void Clear()
		{
			// Unlike the control list, Clear always disposes each page before resetting to ten
			// empty slots.
			for (int i = 0; i < List.Length; i++)
			{
				if (List[i] == null) break;
				List[i].Dispose();
				List[i] = null;
			}
			List = new APage[10];
		}
		public void Add(APage ctrl)
		{
			for (int i = 0; i < List.Length; i++)
			{
				if (List[i] == null)
				{
					List[i] = ctrl;
					break;
				}
			}

			if (Count >= List.Length - 1)
			{
				//Resize Array!
				ResizeArray(ref List, List.Length + 10);
			}
		}
		public void InsertAt(int Index, APage ctrl)
		{
			for (int i = List.Length - 2; i >= Index; i--)
			{
				if (List[i] != null) List[i + 1] = List[i];
			}
			List[Index] = ctrl;

			if (Count >= List.Length - 1)
			{
				//Resize Array!
				ResizeArray(ref List, List.Length + 10);
			}
		}
		public void Remove(APage ctrl, bool Dispose)
		{
			bool F = false;
			for (int i = 0; i < List.Length; i++)
			{
				// Once ctrl is passed, later entries shift down one, and copying the terminating
				// null ends the loop with the list still packed.
				if (F) List[i - 1] = List[i];

				if (List[i] == null) break;

				if (List[i] == ctrl)
				{
					F = true;
				}
			}
			if (Dispose)
			{
				// The page is disposed even when it was not in the list; nulling ctrl clears only
				// the local parameter.
				ctrl.Dispose();
				ctrl = null;
			}
		}
		public void Remove(APage ctrl)
		{
			Remove(ctrl, true);
		}
		public bool Contains(APage ctrl)
		{
			for (int i = 0; i < List.Length; i++)
			{
				if (List[i] == null) break;
				if (List[i] == ctrl)
				{
					return true;
				}
			}
			return false;
		}
		public int Count
		{
			get
			{
				int c = 0;
				for (int i = 0; i < List.Length; i++)
				{
					if (List[i] == null) break;
					c++;
				}
				return c;
			}
		}
    }
}
