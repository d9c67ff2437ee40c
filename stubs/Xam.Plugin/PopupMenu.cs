// Stand-in for Xam.Plugin.PopupMenu: the menu is shown on the console platform and an entry is chosen with `tap`.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Xam.Plugin
{
    public class PopupMenu : BindableObject
    {
        public delegate void ItemSelectedDelegate(string item);
        public event ItemSelectedDelegate OnItemSelected;
        public IList ItemsSource { get; set; }

        public void ShowPopup(View sender)
        {
            ConsolePlatform.Open(new ConsoleOverlay
            {
                Title = "Menu",
                Items = (ItemsSource ?? new object[0]).Cast<object>().Select(i => i?.ToString()).ToList(),
                ItemTapped = item => OnItemSelected?.Invoke(item)
            });
        }
    }
}
