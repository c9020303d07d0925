/*
 * Base for lists that step through ListChoices, turning each selection request into a relative
 * step that subclasses animate and relabel.
 */
using System.Collections.Generic;
using I2.Loc;
namespace Playful.SuperLucky.Ui
{
	public abstract class UIScrollList : UIList
	{
		protected int ScrollListSelectionIndex = 0;
		protected List<string> ListChoices = new List<string>();

		protected UIScrollList()
		{
		}

		public override void SetSelection(int index)
		{
			int deltaValue = index - SelectionIndex;

			// A refused step restores the previous selection; e.g. offset 0 with delta -1 gives -1
			// and is refused.
			if (ScrollListSelectionIndex + deltaValue < 0 || 
			    ScrollListSelectionIndex + deltaValue > ListChoices.Count - 1)
			{
				SelectionIndex = _lastSelectionIndex;
				return;
			}

			BloopArrow(deltaValue);
			UpdateLabels(deltaValue);
			base.SetSelection(index);
		}

		protected abstract void BloopArrow(int delta);
		protected abstract void UpdateLabels(int selectionDelta);
	}
}
