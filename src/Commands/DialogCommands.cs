/*
 * Provides shared OK and Cancel routed UI commands whose display text comes from a localized
 * resource set, loaded once when the class is first used.
 */
using System.Resources;
using System.Windows.Input;

namespace EthernetIPTool.Commands
{
    public static class DialogCommands
    {
		static ResourceManager _res;
		static RoutedUICommand _ok;
		static RoutedUICommand _cancel;

		static DialogCommands()
        {
			// GetString returns null for a key missing from this resource set, which would leave
			// that command's text null.
			_res = new ResourceManager("EthernetIPTool.Resources.LanguageResources.Local.DialogCommandsRes", typeof(App).Assembly);
			_ok = new RoutedUICommand(_res.GetString("ok_Text"), "OK", typeof(DialogCommands));
			_cancel = new RoutedUICommand(_res.GetString("cancel_Text"), "Cancel", typeof(DialogCommands));
		}

        public static RoutedUICommand Ok
        {
            get
            {
                return _ok;
            }
        }

        public static RoutedUICommand Cancel
        {
            get
            {
                return _cancel;
            }
        }
    }
}
