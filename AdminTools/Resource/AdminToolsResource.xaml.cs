/*
 * Code-behind for a XAML resource dictionary; its empty constructor does no setup of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Selnevel.AdminTool.AdminTools.Resource
{
    public partial class AdminToolsResource : ResourceDictionary
    {
        public AdminToolsResource()
        {
        }
    }
}
