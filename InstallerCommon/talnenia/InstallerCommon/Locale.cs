using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace talnenia.InstallerCommon
{
    /// <summary>
    /// The installer's texts in one language, from the library's Resources.resx.
    /// </summary>
    public class Locale
    {
        private readonly CultureInfo culture;

        public Locale(string language)
        {
            culture = new CultureInfo(language);
        }

        /// <summary>The text for the key in this language; null for an unknown key.</summary>
        public string GetString(string key)
        {
            return global::InstallerCommon.Properties.Resources.ResourceManager.GetString(key, culture);
        }

        /// <summary>
        /// Sets the text of each named TextBlock and Button in the grid's tree whose name is a key.
        /// A TextBlock that holds a Hyperlink gets the text on its link.
        /// </summary>
        public void InitializeGridTreeForLocale(Grid grid)
        {
            Localize(grid);
        }

        private void Localize(DependencyObject element)
        {
            string name = (element as FrameworkElement)?.Name;
            string text = string.IsNullOrEmpty(name) ? null : GetString(name);
            if (text != null)
            {
                if (element is TextBlock block)
                {
                    Hyperlink link = block.Inlines.OfType<Hyperlink>().FirstOrDefault();
                    if (link != null)
                    {
                        link.Inlines.Clear();
                        link.Inlines.Add(new Run(text));
                    }
                    else
                    {
                        block.Text = text;
                    }
                }
                else if (element is Button button)
                {
                    button.Content = text;
                }
            }

            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                Localize(child);
            }
        }
    }
}
