using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.Utilities;

namespace TelviTec.FusionView.Controls
{
	//user customizable search 
	public class SearchFeedback
	{
		public int Confidence;
		public string YN = "";

		public SearchFeedback(int confidence, string yn)
		{ 
			Confidence = confidence;
			YN = yn;
		}
	}



	/// <summary>
	/// WrapPanel will make children controls one per row then causing
	/// image too big. This is the custom wrap panel to make children 5 per row
	/// 1. It needs to consider the vertical scrollbar so width-17 is minimal
	/// 2. It needs to consider a margin between images so calculate that
	/// 3. If width is infinity, then arragen child controls in horizontal which is 
	/// not calculated when objects constructed
	/// </summary>
	public class SearchResultsWrapPanel : Panel
	{
		private const double allowanceForScrollBar = 17;

		protected override Size MeasureOverride(Size availableSize)
		{
			if (Children == null || Children.Count == 0) return base.MeasureOverride(availableSize);

			// Children are measured unbounded so every thumbnail reports its natural size
			// regardless of the panel width.
			Size constraint = new Size(Double.PositiveInfinity, Double.PositiveInfinity);	//constraint is infinity

			double curX = 0.0;
			double curY = 0.0;
			double maxY = 0.0;
			double unitWidth, margin;

			// Uses the first child's size from the previous measure pass, since it is read before
			// any child is measured in this pass, so the margin can lag one layout behind.
			unitWidth = Children[0].DesiredSize.Width;
			margin = calculateMargin(availableSize, unitWidth);
			
			// even all of them are default size, each control still has the same width 
			// after measure because the measure is based on infinity
			foreach (UIElement child in Children)
			{
				child.Measure(constraint);

				// There is a bug with ListBox item containers. Do not use this container layout for listviews.
				// 1. For wrap panels, use the GRID containers.
				if (curX + child.DesiredSize.Width + margin > availableSize.Width)
				{
					curY += maxY;
					curX = 0;
					maxY = 0;
				}

				// This only works for alert images, not black-spaces.
				curX += child.DesiredSize.Width + margin;
				if (child.DesiredSize.Height > maxY)
					maxY = child.DesiredSize.Height;

				Logger.GetInstance().WriteVerbose(" availableSize: " + availableSize + " child.DesiredSize.Width: " + child.DesiredSize.Width + " curX: " + curX);
			}
			curY += maxY;
			// Under an unbounded size, report the content extent; otherwise claim the whole
			// offered size. Both are truncated to whole pixels.
			return new Size { Width = Double.IsPositiveInfinity(availableSize.Width) ? (int)curX : (int)availableSize.Width, Height = Double.IsPositiveInfinity(availableSize.Height) ? (int)curY : (int)availableSize.Height };
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			if (Children == null || Children.Count == 0) return base.ArrangeOverride(finalSize);

			double curX = 0.0;
			double curY = 0.0;
			double maxY = 0.0;

			int blackSpaceIndex = -1;
			double unitWidth = -1, unitHeight = -1;

			// 1. Find actual unit
			// 2. Reset unit rect
			bool allUnitSizes = true;
			foreach (UIElement search in Children)
			{
				if (unitWidth < 0)
				{
					unitWidth = search.DesiredSize.Width;
					unitHeight = search.DesiredSize.Height;
				}
				else
				{
					// Takes the smallest size seen; either dimension being smaller replaces both,
					// so unit width and height come from the same child.
					if (search.DesiredSize.Width < unitWidth ||
						search.DesiredSize.Height < unitHeight)
					{
						// Found a smaller unit.
						unitWidth = search.DesiredSize.Width;
						unitHeight = search.DesiredSize.Height;
					}
				}

			}
			foreach (UIElement search in Children)
			{
				if (search.DesiredSize.Width == unitWidth && search.DesiredSize.Height == unitHeight)
				{
					continue;
				}
				allUnitSizes = false;
			}
			int devotedOverflowCell = -1;
			double devotedOverflowX = -1;
			double devotedOverflowPointX = -1;

			if (!allUnitSizes)
			{
				// Only when block size mismatches reqular image size
				foreach (FrameworkElement search in Children)
				{
					blackSpaceIndex++;
					if (search.DesiredSize.Width == unitWidth && search.DesiredSize.Height == unitHeight)
					{
						continue;
					}
					// If several items differ from the unit size, the last one found becomes the
					// larger item.
					devotedOverflowCell = blackSpaceIndex;
					devotedOverflowX = search.DesiredSize.Width;
					devotedOverflowPointX = search.TranslatePoint(new Point(0, 0), this).X;
				}
			}
			// End of first pass for tiled sizes.

			double margin = calculateMargin(finalSize, unitWidth);

			double marginMore = margin / 2;
			if (allUnitSizes)
			{
				// Half a margin on each side of the row centres the evenly spaced items.
				curX = marginMore;	// add margin to the left of left one
				foreach (UIElement child in Children)
				{
					// The margin is not part of the wrap test here, unlike in measure, so a row
					// can hold one more item than measure counted.
					if (curX + child.DesiredSize.Width > finalSize.Width)
					{
						curY += maxY;
						curX = marginMore;		//left one should have margin too
						maxY = 0;
					}
					child.Arrange(new Rect((int)curX, (int)curY, (int)child.DesiredSize.Width, (int)child.DesiredSize.Height));
					curX += child.DesiredSize.Width + margin;

					if (child.DesiredSize.Height > maxY)
						maxY = child.DesiredSize.Height;
				}
			}
			else
			{
				// Only when block size mismatches reqular image size
				int cellsPerRow = (int)(finalSize.Width / unitWidth);	// Items across
				// Two columns are given up, then the count is clamped to 1..3.
				cellsPerRow -= 2;	// For shadow and padding
				if (cellsPerRow <= 0)	// In case we somehow got a negative.
					cellsPerRow = 1;
				// At most 3 search results per row.
				if (cellsPerRow > 3)
					cellsPerRow = 3;
				int cellsBeforeDevote = 0;
				if (devotedOverflowPointX != 0 && unitWidth != 0)
				{
					// Number of unit columns to the left of the larger item, taken from where it
					// sat before this arrange, then clamped to 0..cellsPerRow.
					cellsBeforeDevote = (int)(devotedOverflowPointX / unitWidth);
				}
				if (cellsBeforeDevote > cellsPerRow)
					cellsBeforeDevote = cellsPerRow;
				if (cellsBeforeDevote < 0)
					cellsBeforeDevote = 0;
				blackSpaceIndex = -1;
				foreach (UIElement child in Children)
				{
					blackSpaceIndex++;
					int cellNumberTrue = blackSpaceIndex;
					// Items after the larger one shift back one slot so the larger item takes no
					// grid cell of its own.
					if (blackSpaceIndex > devotedOverflowCell)
						cellNumberTrue--;
					int cellNumber = cellNumberTrue % cellsPerRow;
					int cellRow = cellNumberTrue / cellsPerRow;
					if (blackSpaceIndex == devotedOverflowCell)
					{
						// The larger item always sits in the top row, at the column it occupied
						// before.
						curX = marginMore + cellsBeforeDevote * (unitWidth + margin);
						curY = 0;
					}
					else if (cellNumber < cellsBeforeDevote)
					{
						curX = marginMore + cellNumber * (unitWidth + margin);
						// Rows step by unit height minus 10, so rows overlap by 10 pixels in this
						// mode.
						curY = cellRow * (unitHeight - 10);
					}
					else
					{	// One cell offset to right since devoted.
						// Cells at or right of the larger item are pushed right by its width plus
						// one margin so they flow around it.
						curX = marginMore + cellNumber * (unitWidth + margin) + devotedOverflowX + margin;
						curY = cellRow * (unitHeight - 10);
					}
					child.Arrange(new Rect((int)curX, (int)curY, (int)child.DesiredSize.Width, (int)child.DesiredSize.Height));
				}
			}

			return finalSize;
		}

		// This was in the measure and arrange override, so it was repeated. Move it here.
		private double calculateMargin(Size availableSize, double childWidth)
		{
			// Calculate margin for alert photos to get 5 photos per row
			// There are scrollbar, margin between framework, margin between items
			// so it is unlike to the default wrappanel
			// So we need to find out a margin between those photos in one row
			// this is an experience number by now, need to take advantage of
			// propertychanged event to deal with margin changed when windows width changed
			double margin = (availableSize.Width -
				allowanceForScrollBar - childWidth * 5) / 5;
			// Floor of 4 keeps items apart when the width is too small for five. Example: width
			// 1000, child 180 gives (1000-17-900)/5 = 16.6; width 900 gives negative, so 4.
			margin = Double.IsInfinity(margin) ? 4 : Math.Max(margin, 4);
			return margin;
		}
	}

}
