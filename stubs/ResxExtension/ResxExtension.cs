// Stand-in for a third-party WPF localization library's {Resx} markup extension, which NuGet
// doesn't serve here. It has the members 008's XAML uses (ResxName, Key) and gives the text of Key
// from the product's own string table (UIText), the only one that ResxName names in the XAML.
using System;
using System.Windows.Markup;
using TelviTec.FusionView.Resources;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "Localization")]

namespace Localization
{
    [MarkupExtensionReturnType(typeof(object))]
    public class ResxExtension : MarkupExtension
    {
        public string ResxName { get; set; }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return UIText.Get(Key);
        }
    }
}
