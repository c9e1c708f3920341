/*
 * Holds AControl references packed from index 0 in a plain array whose first null marks the end,
 * so Count, Contains, Clear, Sort and Remove scan only up to that null. Add and InsertAt grow the
 * array by ten slots whenever Count reaches Length - 1, which keeps a null after the last entry.
 * Removing a plugin while the desktop page is shown also searches the desktop subpages and the
 * lockscreen's current subpage for a plugin of the same name, and calls DisposeStatic if none is
 * found.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;

namespace Infinity {
	public class MyArrayList {

		/// <summary>
		/// Copies into a longer array and rebinds the caller's field through ref, so entries keep
		/// their indexes.
		/// </summary>
		static void ResizeArray(ref AControl[] a, int newSize) { 
			AControl[] scratch = new AControl[newSize]; 
			a.CopyTo(scratch, 0);
			a = scratch; 
		}

		public AControl[] List = new AControl[10]; //pre-alloc 10 controls
		public void Clear() {
			Clear(false);
		}
		public void Clear(bool Dispose) {
			// Stops at the first null, so only packed entries are disposed; the field is then
			// replaced by a fresh ten-slot array either way.
			for (int i = 0; i < List.Length; i++) {
				if (List[i] == null) break;
                if (Dispose) List[i].Dispose();
                List[i] = null;
			}
			List = new AControl[10];
		}
		public void Add(AControl ctrl) {
			for (int i = 0; i < List.Length; i++) {
				if (List[i] == null) {
					List[i] = ctrl;
					break;
				}
			}

			// Example: with 10 slots, the ninth Add makes Count 9 >= 9, so the array grows to 20
			// and slot 9 stays null.
			if (Count >= List.Length-1) {
				//Resize Array!
				ResizeArray(ref List, List.Length + 10);
			}
		}
		public void InsertAt(int Index, AControl ctrl) {
			// Starts at Length - 2 so i + 1 stays in bounds; each entry from Index upward moves up
			// one slot, the last one into the trailing null.
			for (int i = List.Length-2; i >= Index; i--) {
				if (List[i] != null) List[i + 1] = List[i];
			}
			List[Index] = ctrl;

			if (Count >= List.Length - 1) {
				//Resize Array!
				ResizeArray(ref List, List.Length + 10);
			}
		}

		public void Switch(int Index, AControl ctrl) {
			int C = -1;
			for(int i=0;i<List.Length;i++) { 
				if(List[i]==ctrl) {
					C = i;
					break;
				}
			}
			// A ctrl that is not in the list leaves it unchanged; otherwise the entries at Index
			// and C trade places.
			if (C < 0) return;

			AControl temp = List[Index];
			List[Index]=ctrl;
			List[C]=temp;
		}

		public void Remove(AControl ctrl, bool Dispose) {
			bool F = false;
			for (int i = 0; i < List.Length; i++) {
				// After the match, each later slot, including the terminating null, is copied down
				// one; removing B from [A,B,C,null] gives [A,C,null,null].
				if (F) List[i-1] = List[i];
				
				if (List[i] == null) break; 
				
				if (List[i] == ctrl) {
					F = true;
				}
			}
			// Runs whether or not ctrl was in this list, and after the shift, so if this list is
			// one of those searched, the removed entry is no longer seen.
			APage rpage = InfinityForm.frmM.CurrentPage;
			if (rpage.Name == "pDesktop" && ctrl is APlugin) {
				bool found = false;
				for (int i = 0; i < rpage.SubPages.Count; i++) {
					ASubPage sp = rpage.SubPages.List[i];
					if (sp == null) break;
					for(int j=0;j<sp.Movable.Count;j++) {
						AControl rctrl = sp.Movable.List[j];
						if (rctrl == null) break;
						if (rctrl is APlugin && rctrl.Name == ctrl.Name) {
							found = true;
							break;
						}
					}
					if (found) break;
				}
				int lpid = InfinityForm.frmM.PageID("pLockscreen");
				if (lpid >= 0) {
					for (int j = 0; j < InfinityForm.frmM.Pages.List[lpid].CurrentSubpage.Movable.Count; j++) {
						AControl rctrl = InfinityForm.frmM.Pages.List[lpid].CurrentSubpage.Movable.List[j];
						if (rctrl == null) break;
						if (rctrl is APlugin && rctrl.Name == ctrl.Name) {
							found = true;
							break;
						}
					}

				}
				if (!found) {
					((APlugin)ctrl).DisposeStatic();
				}
					
				//find other page, dispose static if failed
			}
			if (Dispose) {
				ctrl.Dispose();
				ctrl = null;
			}
		}
		public void Remove(AControl ctrl) {
			Remove(ctrl, true);
		}
		public bool Contains(AControl ctrl) {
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
		public void Sort() {
			System.Collections.ArrayList l1 = new System.Collections.ArrayList();
			System.Collections.ArrayList l2 = new System.Collections.ArrayList();
			// Non-spacers are sorted with ArrayList.Sort, which needs comparable controls; spacers
			// follow in their original order.
			for (int i = 0; i < List.Length; i++) {
				if (List[i] == null) break;
				if (!(List[i] is CSpacer)) {
					l1.Add(List[i]);
				} else {
					l2.Add(List[i]);
				}
			}
			l1.Sort();
			int ap=0;
			foreach (AControl c in l1) {
				List[ap] = c;
				ap++;
			}
			l1.Clear();
			foreach (AControl c in l2) {
				List[ap] = c;
				ap++;
			}
			l2.Clear();
		}
	}
}
