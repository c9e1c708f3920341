/*
 * Keeps ASubPage references packed from index 0 in an array ended by the first null, growing by
 * ten slots when Count reaches Length - 1 so a null always follows the last entry. Entries can be
 * removed by reference or by position, and both paths close the gap.
 */
using System;
using System.Collections.Generic;

namespace Infinity {
	public class SPArrayList {

		static void ResizeArray(ref ASubPage[] a, int newSize) {
			ASubPage[] scratch = new ASubPage[newSize];
			a.CopyTo(scratch, 0);
			a = scratch;
		}

		public ASubPage[] List = new ASubPage[10]; //pre-alloc 10 controls
		public void Clear() {
			for (int i = 0; i < List.Length; i++) {
				if (List[i] == null) break;
				List[i].Dispose();
				List[i] = null;
			}
			List = new ASubPage[10];
		}
		public void Add(ASubPage ctrl) {
			for (int i = 0; i < List.Length; i++) {
				if (List[i] == null) {
					List[i] = ctrl;
					break;
				}
			}

			if (Count >= List.Length - 1) {
				//Resize Array!
				ResizeArray(ref List, List.Length + 10);
			}
		}
		public void InsertAt(int Index, ASubPage ctrl) {
			for (int i = List.Length - 2; i >= Index; i--) {
				if (List[i] != null) List[i + 1] = List[i];
			}
			List[Index] = ctrl;

			if (Count >= List.Length - 1) {
				//Resize Array!
				ResizeArray(ref List, List.Length + 10);
			}
		}
		public void Remove(ASubPage ctrl, bool Dispose) {
			bool F = false;
			for (int i = 0; i < List.Length; i++) {
				if (F) List[i - 1] = List[i];

				if (List[i] == null) break;

				if (List[i] == ctrl) {
					F = true;
				}
			}
			if (Dispose) {
				// Disposes ctrl even if it was not found in the list.
				ctrl.Dispose();
				ctrl = null;
			}
		}
		public void RemoveAt(int Index) {
			// The entry is always disposed, unlike Remove(ctrl, false); example: RemoveAt(0) on
			// [A,B,C,null] disposes A, nulls slot 0, moves B and C down, and returns when the null
			// lands in slot 2, leaving [B,C,null,null].
			if (List[Index] != null) List[Index].Dispose();
			for (int i = Index; i < List.Length; i++) {
				
				if (i == Index) {
					List[i] = null;
				}
				else if (i > 0 && i < List.Length - 1) {
					List[i - 1] = List[i];
					if (List[i] == null) return;
				}
			}
		}
		public void Remove(ASubPage ctrl) {
			Remove(ctrl, true);
		}
		public bool Contains(ASubPage ctrl) {
			for (int i = 0; i < List.Length; i++) {
				if (List[i] == null) break;
				if (List[i] == ctrl) {
					return true;
				}
			}
			return false;
		}
		public int Count {
			get {
				int c = 0;
				for (int i = 0; i < List.Length; i++) {
					if (List[i] == null) break;
					c++;
				}
				return c;
			}
		}
	}
}
