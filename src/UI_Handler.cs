/*
 * Walks a WPF element's visual tree depth-first and returns false as soon as any element, the
 * parent included, has a validation error. True means no error was found anywhere in the tree.
 */
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FenneTro
{
    public class UI_Handler
    {
        public static bool check_data_validation(DependencyObject parent)
        {
            if (Validation.GetHasError(parent))
                return false;

            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // A failing child stops the walk immediately, so later siblings are not visited.
                if (!check_data_validation(child))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
