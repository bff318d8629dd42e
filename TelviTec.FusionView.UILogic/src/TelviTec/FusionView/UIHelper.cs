/*
 * Static helpers for WPF layout sizes and visual-tree searches. Downward searches walk
 * VisualTreeHelper children depth-first and return the first match; upward searches follow
 * GetParent until they find a match or reach the root. FindSubElement either compares names
 * directly or, given a y position, hit-tests a row of points inside each child through
 * ScanForElementAtYPos.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace TelviTec.FusionView
{
	public static class UIHelper
	{
        /// <summary>
        /// Adds the horizontal margins to the rendered width, e.g. ActualWidth 100 with margins 5
        /// and 5 gives 110.
        /// </summary>
        public static double EffectiveWidth(FrameworkElement element)
        {
            return element.Margin.Left + element.ActualWidth + element.Margin.Right;
        }

        public static double EffectiveHeight(FrameworkElement element)
        {
            return element.Margin.Top + element.ActualHeight + element.Margin.Bottom;
        }

        public static FrameworkElement FindSubElement(FrameworkElement containingElement, string name)
        {
            return FindSubElement(containingElement, name, _yPosScanNotUsed);
        }

        /// <summary>
        /// Pre-order: a child is tested before its subtree, and its subtree is searched before its
        /// next sibling. Children that are not FrameworkElements are skipped together with their
        /// subtrees. The -1 sentinel selects name mode.
        /// </summary>
        public static FrameworkElement FindSubElement(FrameworkElement containingElement, string name, int yPos)
		{
			FrameworkElement foundElement = null;

			int childCount = VisualTreeHelper.GetChildrenCount(containingElement);
			for (int i = 0; i < childCount; i++)
			{
				DependencyObject obj = VisualTreeHelper.GetChild(containingElement, i);

				if (obj is FrameworkElement)
				{
					foundElement = obj as FrameworkElement;

                    if (yPos == _yPosScanNotUsed)
                    {
                        if (foundElement.Name == name)
                            return foundElement;
                    }
                    else
                    {
                        // In scan mode the child's own name is not compared; only hit-test results
                        // inside it count, with yPos taken in the child's own coordinates.
                        FrameworkElement tryFindElement = ScanForElementAtYPos(foundElement, name, yPos);
                        if (tryFindElement != null)
                            return tryFindElement;
                    }

					foundElement = FindSubElement(foundElement, name, yPos);
					if (foundElement != null)
						return foundElement;
				}
			}
			return null;
		}

        /// <summary>
        /// Probes x = 0, 4, 8 and so on while below ActualWidth, e.g. width 10 probes 0, 4 and 8,
        /// and returns the first probed element with the given name.
        /// </summary>
        public static FrameworkElement ScanForElementAtYPos(FrameworkElement containingElement, string name, int yPos) 
        {
            Point pt = new Point(0, yPos);
            for ( double x = 0; x < containingElement.ActualWidth; x += 4)
            {
                pt.X = x;
                IInputElement inputElement = containingElement.InputHitTest(pt);
                if (inputElement is FrameworkElement)
                {
                    FrameworkElement element = inputElement as FrameworkElement;
                    if (element.Name == name)
                        return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the exact runtime type, not subclasses, and recurses only into Visual children;
        /// a null child returns null without checking later siblings.
        /// </summary>
        public static DependencyObject FindSubObject(DependencyObject containingObj, Type objType)
		{
			int childCount = VisualTreeHelper.GetChildrenCount(containingObj);
			for (int i = 0; i < childCount; i++)
			{
				DependencyObject obj2 = VisualTreeHelper.GetChild(containingObj, i);
				if (obj2 == null)
					return null;
				if (obj2.GetType() == objType)
					return obj2;
                if (obj2 is Visual)
                {
                    obj2 = FindSubObject(obj2, objType);
                    if (obj2 != null)
                        return obj2;
                }
			}
			return null;
		}

        public static object SearchForContainingObjectOfType(DependencyObject containedObject, Type objType)
        {
            // Starts at the parent, so containedObject itself is never tested; matches the exact
            // type only.
            DependencyObject obj = VisualTreeHelper.GetParent(containedObject);
            if (obj == null)
                return null;
            if (obj.GetType() == objType)
                return obj;
            return UIHelper.SearchForContainingObjectOfType(obj, objType);
        }

        public static object SearchForContainingObjectOfClass(DependencyObject containedObject, Type objType)
        {
            DependencyObject obj = VisualTreeHelper.GetParent(containedObject);
            if (obj == null)
                return null;
            // IsSubclassOf is strict, so an ancestor whose type is exactly objType is passed over.
            if (obj.GetType().IsSubclassOf(objType))
                return obj;
            return UIHelper.SearchForContainingObjectOfClass(obj, objType);
        }

        private const int _yPosScanNotUsed = -1;

	}
}
