// The device's typed commands (tap, type, pick, pull, back, rotate, js, push, wait, show), run on the main looper as touches and keys would be.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.OS;
using Plugin.FirebasePushNotification;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    public static class Commands
    {
        /// <summary>
        /// Run splits the line at its first space into a verb and the trimmed rest. Back, tap,
        /// type, pick, pull, js and push reach the UI through Looper.MainLooper.Send, so they run
        /// on the main thread and their exceptions come back here. An empty string means success;
        /// any other string is a message to print.
        /// </summary>
        public static string Run(Device device, string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();

            switch (verb)
            {
                case "show":
                    return "";
                case "wait":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                        return "usage: wait <secondes>";
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return "";
                case "rotate":
                    ActivityThread.Rotate();
                    return "";
                case "back":
                    Looper.MainLooper.Send(() => device.Activity.OnBackPressed());
                    return "";
                case "tap":
                    return Looper.MainLooper.Send(() => Tap(rest));
                case "type":
                    return Looper.MainLooper.Send(() => Type(rest));
                case "pick":
                    return Looper.MainLooper.Send(() => Pick(rest));
                case "pull":
                    var pulled = Looper.MainLooper.Send(() => Pull(rest));
                    // The screen is printed once the list's spinner is gone, as the user waits for it.
                    for (var end = DateTime.Now + Device.MaxSettle; DateTime.Now < end && Looper.MainLooper.Send(Refreshing);)
                        Thread.Sleep(100);
                    return pulled;
                case "js":
                    return Looper.MainLooper.Send(() => Js(rest));
                case "push":
                    // Leading key=value words are data keys of the message (e.g. idAdvice=1).
                    var data = new Dictionary<string, object>();
                    var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
                    // The Count > 1 test keeps the last word for the body, and IndexOf > 0 skips
                    // words that start with '='. For example, "push idAdvice=1 hello" gives
                    // idAdvice="1" and body "hello", while "push a=1" alone gives body "a=1".
                    while (words.Count > 1 && words[0].IndexOf('=') > 0)
                    {
                        var pair = words[0].Split('=', 2);
                        data[pair[0]] = pair[1];
                        words.RemoveAt(0);
                    }
                    data["body"] = string.Join(" ", words);
                    Looper.MainLooper.Send(() => CrossFirebasePushNotification.Current.ReceiveNotification(data));
                    return "";
                default:
                    return $"commande inconnue: {verb}";
            }
        }

        /// <summary>
        /// The items a touch can reach: the top popup alone when one is shown, otherwise the layers
        /// from the top down.
        /// </summary>
        private static IEnumerable<ScreenItem> Reachable()
        {
            var layers = Screen.Layers();
            layers.Reverse();
            if (layers.Count > 0 && layers[0].Kind == "popup")
                return layers[0].Items;
            return layers.SelectMany(l => l.Items);
        }

        private static ScreenItem Find(IEnumerable<ScreenItem> items, string target)
        {
            var list = items.ToList();
            // Three passes are tried in order: an exact name, then an exact trimmed text, then a
            // substring of a text (only on items with a Line). The first pass that matches wins,
            // so a name beats any text.
            return list.FirstOrDefault(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase))
                ?? list.FirstOrDefault(i => i.Texts.Any(t => t != null && string.Equals(t.Trim(), target, StringComparison.OrdinalIgnoreCase)))
                ?? list.FirstOrDefault(i => i.Line != null && i.Texts.Any(t => t != null && t.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        public static string Tap(string target)
        {
            if (target.Length == 0)
                return "usage: tap <texte ou x:Name>";
            var item = Find(Reachable(), Unquote(target));
            if (item == null)
                return $"rien à toucher: {target}";

            // The walk climbs from the found element through its parents until something reacts,
            // and it gives up at the first Page.
            for (var element = item.Element; element != null; element = element.Parent)
            {
                switch (element)
                {
                    case Button button:
                        if (!button.IsEnabled)
                            return $"bouton inactif: {target}";
                        ((IButtonController)button).SendClicked();
                        return "";
                    case ImageButton imageButton:
                        if (!imageButton.IsEnabled)
                            return $"bouton inactif: {target}";
                        ((IButtonController)imageButton).SendClicked();
                        return "";
                    case Switch sw:
                        sw.IsToggled = !sw.IsToggled;
                        return "";
                    case CheckBox check:
                        check.IsChecked = !check.IsChecked;
                        return "";
                    case ToolbarItem toolbarItem:
                        ((IMenuItemController)toolbarItem).Activate();
                        return "";
                }

                if (element is View view)
                {
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null)
                    {
                        tap.SendTapped(view);
                        return "";
                    }
                }

                if (item.List != null && (element == item.Cell || element == item.List))
                {
                    ((IListViewController)item.List).NotifyRowTapped(item.Index, item.Cell);
                    return "";
                }

                if (element is SelectableItemsView selectable && item.Item != null && element == item.Owner)
                {
                    selectable.SelectedItem = item.Item;
                    return "";
                }

                if (element is Page)
                    break;
            }
            return $"rien ne réagit au toucher sur: {target}";
        }

        public static string Type(string args)
        {
            var fields = Reachable().Where(i => i.Element is Entry || i.Element is Editor || i.Element is SearchBar).ToList();
            if (!Split(args, fields, out var item, out var text))
                return "usage: type <placeholder ou x:Name> <texte>  (champ introuvable)";
            switch (item.Element)
            {
                case Entry entry:
                    entry.Text = text;
                    break;
                case Editor editor:
                    editor.Text = text;
                    break;
                case SearchBar search:
                    search.Text = text;
                    break;
            }
            return "";
        }

        public static string Pick(string args)
        {
            var pickers = Reachable().Where(i => i.Element is Picker).ToList();
            if (!Split(args, pickers, out var item, out var choice))
                return "usage: pick <liste> <choix>  (liste introuvable)";
            var picker = (Picker)item.Element;
            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase))
                ?? picker.Items.FirstOrDefault(i => i.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0));
            if (index < 0)
                return $"pas de choix « {choice} » (choix: {string.Join(" | ", picker.Items)})";
            picker.SelectedIndex = index;
            return "";
        }

        /// <summary>
        /// The pull-down on the pull-to-refresh layout that holds the target, or on the only one on
        /// screen when no target is given; the layout takes it as IsRefreshing set to true.
        /// </summary>
        public static string Pull(string target)
        {
            var reachable = Reachable().ToList();
            var layouts = reachable.Select(i => i.Element).OfType<PullToRefreshLayout>().ToList();
            if (layouts.Count == 0)
                return "rien à tirer à l'écran";
            PullToRefreshLayout layout = null;
            if (target.Length == 0)
            {
                if (layouts.Count > 1)
                    return "usage: pull <texte ou x:Name>";
                layout = layouts[0];
            }
            else
            {
                for (Element element = Find(reachable, Unquote(target))?.Element; element != null && layout == null; element = element.Parent)
                    layout = element as PullToRefreshLayout;
                if (layout == null)
                    return $"rien à tirer: {target}";
            }
            layout.IsRefreshing = true;
            return "";
        }

        private static bool Refreshing() => Reachable().Any(i => i.Element is PullToRefreshLayout layout && layout.IsRefreshing);

        public static string Js(string data)
        {
            foreach (var item in Reachable())
            {
                if (!(item.Element is VisualElement visual))
                    continue;
                var renderer = Platform.GetRenderer(visual);
                if (renderer?.View is Android.Views.ViewGroup group)
                {
                    for (var i = 0; i < group.ChildCount; i++)
                    {
                        if (group.GetChildAt(i) is Android.Webkit.WebView web)
                            return web.CallPageFunction("invokeCSharpAction", data) is string error ? "js: " + error : "";
                    }
                }
            }
            return "aucune page web à l'écran";
        }

        /// <summary>
        /// Splits "target text" where the target (a placeholder, title or x:Name) may hold spaces
        /// or be quoted: the longest leading words naming a field win.
        /// </summary>
        private static bool Split(string args, List<ScreenItem> candidates, out ScreenItem item, out string rest)
        {
            item = null;
            rest = null;
            args = args.Trim();
            if (args.StartsWith("\""))
            {
                var end = args.IndexOf('"', 1);
                if (end > 0)
                {
                    item = Find(candidates, args.Substring(1, end - 1));
                    rest = Unquote(args.Substring(end + 1).Trim());
                    return item != null;
                }
            }

            var words = args.Split(' ');
            // Longer prefixes are tried first. For "Last name Smith", the whole line is tried,
            // then "Last name", which matches a field with that placeholder and leaves "Smith". If
            // no prefix matches exactly, the first word is taken as a substring of a text.
            for (var n = words.Length; n >= 1; n--)
            {
                var target = string.Join(" ", words.Take(n));
                var exact = candidates.FirstOrDefault(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase) ||
                    i.Texts.Any(t => t != null && string.Equals(t.Trim(), target, StringComparison.OrdinalIgnoreCase)));
                if (exact != null)
                {
                    item = exact;
                    rest = Unquote(string.Join(" ", words.Skip(n)));
                    return true;
                }
            }
            item = candidates.FirstOrDefault(i => i.Texts.Any(t => t != null && t.IndexOf(words[0], StringComparison.OrdinalIgnoreCase) >= 0));
            rest = Unquote(string.Join(" ", words.Skip(1)));
            return item != null;
        }

        private static string Unquote(string text)
        {
            return text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
        }
    }
}
