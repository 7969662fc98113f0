// The device's screen as text: the pages on screen (main page, slide menu when open, modal pages, popups on top) walked into one line per control, which the commands also use to find their targets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Services;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace AndroidDevice
{
    /// <summary>
    /// One thing on screen: the element, what is printed for it (null for parts only reachable by
    /// commands) and the texts a command may name it by.
    /// </summary>
    public class ScreenItem
    {
        public Element Element { get; set; }

        public string Line { get; set; }

        public string Name { get; set; }

        public List<string> Texts { get; } = new List<string>();

        public int Depth { get; set; }

        public ListView List { get; set; }

        public Cell Cell { get; set; }

        public int Index { get; set; } = -1;

        public object Item { get; set; }

        public Element Owner { get; set; }
    }

    public class ScreenLayer
    {
        public string Kind { get; set; }

        public Element Root { get; set; }

        public List<ScreenItem> Items { get; } = new List<ScreenItem>();
    }

    public static class Screen
    {
        private static readonly System.Reflection.FieldInfo NamesOfScope =
            typeof(NameScope).GetField("_values", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// The page shown inside a navigation, tabbed or master-detail page.
        /// </summary>
        public static Page Leaf(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigation when navigation.CurrentPage != null:
                        page = navigation.CurrentPage;
                        continue;
                    case TabbedPage tabbed when tabbed.CurrentPage != null:
                        page = tabbed.CurrentPage;
                        continue;
                    case FlyoutPage flyout when flyout.Detail != null:
                        page = flyout.IsPresented && flyout.Flyout != null ? flyout.Flyout : flyout.Detail;
                        continue;
                    default:
                        return page;
                }
            }
        }

        /// <summary>
        /// The layers on screen, bottom first.
        /// </summary>
        public static List<ScreenLayer> Layers()
        {
            var layers = new List<ScreenLayer>();
            var app = Application.Current;
            if (app?.MainPage == null)
                return layers;

            var main = Leaf(app.MainPage);
            layers.Add(Build("page", main));
            if (main is MenuContainerPage container && container.SlideMenu != null && container.SlideMenu.IsShown)
                layers.Add(Build("menu", container.SlideMenu));
            foreach (var modal in app.MainPage.Navigation.ModalStack)
                layers.Add(Build("modal", Leaf(modal)));
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                layers.Add(Build("popup", popup));
            return layers;
        }

        public static Page CurrentPage()
        {
            return Layers().LastOrDefault(l => l.Root is Page && l.Kind != "popup")?.Root as Page;
        }

        public static string Render()
        {
            var text = new StringBuilder();
            var metrics = Android.Content.Res.Resources.System.DisplayMetrics;
            text.AppendLine($"┌─ écran {metrics.WidthPixels}x{metrics.HeightPixels} ─");
            foreach (var layer in Layers())
            {
                text.AppendLine(Header(layer));
                foreach (var item in layer.Items.Where(i => i.Line != null))
                    text.AppendLine("│ " + new string(' ', 2 * item.Depth) + item.Line);
            }
            text.Append("└─");
            return text.ToString();
        }

        private static string Header(ScreenLayer layer)
        {
            var name = layer.Root.GetType().Name;
            var title = (layer.Root as Page)?.Title;
            var header = layer.Kind == "page" ? "" : layer.Kind + " ";
            if (layer.Kind == "page" && Application.Current.MainPage is NavigationPage navigation && navigation.StackDepth > 1)
                header += "← ";
            return "├─ " + header + name + (string.IsNullOrEmpty(title) ? "" : " « " + title + " »");
        }

        public static string NameOf(Element element)
        {
            for (Element scopeHolder = element; scopeHolder != null; scopeHolder = scopeHolder.Parent)
            {
                if (NameScope.GetNameScope(scopeHolder) is NameScope scope &&
                    NamesOfScope.GetValue(scope) is Dictionary<object, string> names &&
                    names.TryGetValue(element, out var name))
                    return name;
            }
            return null;
        }

        private static ScreenLayer Build(string kind, Element root)
        {
            var layer = new ScreenLayer { Kind = kind, Root = root };
            if (root is Page page && page.ToolbarItems.Count > 0)
            {
                foreach (var toolbarItem in page.ToolbarItems)
                {
                    var item = new ScreenItem { Element = toolbarItem, Line = $"Menu [{toolbarItem.Text}]" };
                    item.Texts.Add(toolbarItem.Text);
                    layer.Items.Add(item);
                }
            }
            if (root is TabbedPage tabbed)
                layer.Items.Add(new ScreenItem { Line = "Onglets: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? $"[{c.Title}]" : c.Title)) });
            foreach (var child in root.LogicalChildren)
                Walk(child, layer.Items, 0, null);
            return layer;
        }

        private static void Walk(Element element, List<ScreenItem> items, int depth, Element owner)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;

            var item = new ScreenItem { Element = element, Depth = depth, Name = NameOf(element), Owner = owner };
            var label = item.Name != null ? " #" + item.Name : "";
            var childDepth = depth;

            switch (element)
            {
                case Label l:
                    var text = l.FormattedText?.ToString() ?? l.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        item.Line = $"{OneLine(text)}{label}{Tappable(l)}";
                        item.Texts.Add(text);
                    }
                    break;
                case Button b:
                    item.Line = $"Bouton [{OneLine(b.Text) ?? Source(b.ImageSource)}]{label}{(b.IsEnabled ? "" : " (inactif)")}";
                    item.Texts.Add(b.Text);
                    break;
                case ImageButton ib:
                    item.Line = $"Bouton image [{Source(ib.Source)}]{label}{(ib.IsEnabled ? "" : " (inactif)")}";
                    item.Texts.Add(Source(ib.Source));
                    break;
                case Image image:
                    if (HasTap(image) || item.Name != null)
                    {
                        item.Line = $"Image {Source(image.Source)}{label}{Tappable(image)}";
                        item.Texts.Add(Source(image.Source));
                    }
                    break;
                case Entry entry:
                    item.Line = $"Saisie «{entry.Placeholder}»{label}: {Masked(entry.Text, entry.IsPassword)}{(entry.IsEnabled ? "" : " (inactif)")}";
                    item.Texts.Add(entry.Placeholder);
                    break;
                case Editor editor:
                    item.Line = $"Zone de texte «{editor.Placeholder}»{label}: {OneLine(editor.Text)}";
                    item.Texts.Add(editor.Placeholder);
                    break;
                case SearchBar search:
                    item.Line = $"Recherche «{search.Placeholder}»{label}: {search.Text}";
                    item.Texts.Add(search.Placeholder);
                    break;
                case Switch sw:
                    item.Line = $"Interrupteur{label}: {(sw.IsToggled ? "oui" : "non")}";
                    item.Texts.Add("Interrupteur");
                    break;
                case CheckBox check:
                    item.Line = $"Case{label}: {(check.IsChecked ? "[x]" : "[ ]")}";
                    break;
                case Picker picker:
                    item.Line = $"Liste déroulante «{picker.Title}»{label}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-")}  (choix: {string.Join(" | ", picker.Items)})";
                    item.Texts.Add(picker.Title);
                    // A picker without a title is named by the choice it shows.
                    item.Texts.Add(picker.SelectedItem as string);
                    break;
                case DatePicker date:
                    item.Line = $"Date{label}: {date.Date.ToString(date.Format)}";
                    break;
                case Slider slider:
                    item.Line = $"Curseur{label}: {slider.Value}";
                    break;
                case Stepper stepper:
                    item.Line = $"Compteur{label}: {stepper.Value}";
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        item.Line = "(chargement…)";
                    break;
                case PullToRefreshLayout pull:
                    if (pull.IsRefreshing)
                        item.Line = "(actualisation…)";
                    break;
                case ProgressBar progress:
                    item.Line = $"Progression{label}: {progress.Progress:P0}";
                    break;
                case ListView list:
                    item.Line = $"Liste{label}:";
                    items.Add(item);
                    AddListItems(list, items, depth + 1);
                    return;
                case ItemsView itemsView:
                    item.Line = $"Liste{label}:";
                    items.Add(item);
                    AddTemplatedItems(itemsView, itemsView.ItemsSource, itemsView.ItemTemplate, items, depth + 1);
                    return;
                case WebView web:
                    item.Line = $"Web{label}: {DescribeSource(web.Source)}";
                    break;
            }

            var native = DescribeNative(element as VisualElement);
            if (native != null)
                item.Line = $"{element.GetType().Name}{label}: {native}";
            else if (item.Line == null && element.GetType().Name.Contains("Video"))
                item.Line = $"{element.GetType().Name}{label}: {DescribeVideoElement(element)}";

            if (item.Line == null && item.Name != null && HasTap(element))
                item.Line = $"Zone{label} (touchable)";

            items.Add(item);
            foreach (var child in element.LogicalChildren)
                Walk(child, items, childDepth, owner);
        }

        private static void AddListItems(ListView list, List<ScreenItem> items, int depth)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                AddCells(list, cells, 0, items, depth);
                return;
            }
            // Grouped: each group's header cell, then its rows; the index counts headers and rows
            // alike, as the list's row taps do.
            var index = 0;
            for (var g = 0; g < cells.Count; g++)
            {
                AddCells(list, new[] { cells[g] }, index++, items, depth);
                var group = cells.GetGroup(g);
                AddCells(list, group, index, items, depth + 1);
                index += group.Count;
            }
        }

        private static void AddCells(ListView list, IReadOnlyList<Cell> cells, int firstIndex, List<ScreenItem> items, int depth)
        {
            for (var n = 0; n < cells.Count; n++)
            {
                var i = firstIndex + n;
                var cell = cells[n];
                var entry = new ScreenItem { Element = cell, List = list, Cell = cell, Index = i, Item = cell.BindingContext, Depth = depth, Owner = list };
                var texts = new List<string>();
                switch (cell)
                {
                    case TextCell textCell:
                        texts.Add(textCell.Text);
                        if (!string.IsNullOrEmpty(textCell.Detail))
                            texts.Add(textCell.Detail);
                        break;
                    case SwitchCell switchCell:
                        texts.Add($"{switchCell.Text}: {(switchCell.On ? "oui" : "non")}");
                        break;
                    case EntryCell entryCell:
                        texts.Add($"{entryCell.Label} {entryCell.Text}");
                        break;
                    case ViewCell viewCell when viewCell.View != null:
                        var inner = new List<ScreenItem>();
                        Walk(viewCell.View, inner, depth + 1, list);
                        texts.AddRange(inner.Where(x => x.Line != null).Select(x => x.Line));
                        foreach (var x in inner)
                        {
                            x.Line = null;
                            x.List = list;
                            x.Cell = cell;
                            x.Index = i;
                        }
                        items.Add(entry);
                        items.AddRange(inner);
                        break;
                }
                texts = texts.Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
                entry.Texts.AddRange(texts);
                entry.Line = (Equals(list.SelectedItem, cell.BindingContext) && cell.BindingContext != null ? "* " : "- ") +
                    (texts.Count > 0 ? string.Join(" | ", texts.Select(OneLine)) : cell.BindingContext?.ToString());
                if (!items.Contains(entry))
                    items.Add(entry);
            }
        }

        private static void AddTemplatedItems(Element owner, IEnumerable source, DataTemplate template, List<ScreenItem> items, int depth)
        {
            if (source == null)
                return;
            var index = 0;
            foreach (var data in source)
            {
                var entry = new ScreenItem { Element = owner, Item = data, Index = index++, Depth = depth, Owner = owner };
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(data, owner) : template;
                if (chosen?.CreateContent() is View view)
                {
                    view.BindingContext = data;
                    view.Parent = owner;
                    var inner = new List<ScreenItem>();
                    Walk(view, inner, depth + 1, owner);
                    entry.Texts.AddRange(inner.Where(x => x.Line != null).Select(x => x.Line));
                }
                else
                {
                    entry.Texts.Add(data?.ToString());
                }
                entry.Line = "- " + string.Join(" | ", entry.Texts.Select(OneLine));
                items.Add(entry);
            }
        }

        /// <summary>
        /// What the native views of the element's renderer hold: a web page or a playing video.
        /// </summary>
        private static string DescribeNative(VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            if (renderer == null)
                return null;
            var parts = new List<string>();
            // Android's public WebView has no member holding the HTML it was given, and its
            // TextureView and VideoView expose no MediaPlayer, so the Data and Player members read
            // in this loop belong only to this stub's views; on Android an app cannot read either
            // one from these widgets.
            foreach (var view in Descendants(renderer.View))
            {
                switch (view)
                {
                    case Android.Webkit.WebView web:
                        parts.Add(DescribePage(web.Data, web.Url));
                        break;
                    case Android.Views.TextureView texture:
                        parts.Add(DescribePlayer(texture.Player));
                        break;
                    case Android.Widget.VideoView video:
                        parts.Add(DescribePlayer(video.Player));
                        break;
                }
            }
            return parts.Count == 0 ? "(vide)" : string.Join("; ", parts);
        }

        private static IEnumerable<AView> Descendants(AView view)
        {
            yield return view;
            if (view is Android.Views.ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in Descendants(group.GetChildAt(i)))
                        yield return child;
                }
            }
        }

        private static string DescribePlayer(Android.Media.MediaPlayer player)
        {
            // Android's MediaPlayer only takes a data source through its SetDataSource methods and
            // has no way to read it back, so the DataSource value checked here, and the file name
            // taken from it below, exist only on this stub's player.
            if (player?.DataSource == null)
                return "vidéo: rien";
            if (player.Duration == 0)
                return $"vidéo: {System.IO.Path.GetFileName(player.DataSource)} (illisible)";
            return $"vidéo: {System.IO.Path.GetFileName(player.DataSource)} ({(player.IsPlaying ? "en lecture" : "arrêtée")} {player.CurrentPosition / 1000.0:0.0}/{player.Duration / 1000.0:0.0} s)";
        }

        public static string DescribePage(string html, string url)
        {
            if (string.IsNullOrEmpty(html))
                return string.IsNullOrEmpty(url) ? "page vide" : "page " + url;
            var title = Regex.Match(html, @"<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value.Trim();
            var body = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            body = Regex.Replace(Regex.Replace(body, "<[^>]+>", " "), @"\s+", " ").Trim();
            if (body.Length > 120)
                body = body.Substring(0, 120) + "…";
            // A chart page draws with its script: its data line stands for the text it shows.
            if (body.Length == 0)
                body = Regex.Match(html, @"var donnees = .*?;").Value;
            return $"page HTML {html.Length} car.{(title.Length > 0 ? " « " + title + " »" : "")}{(body.Length > 0 ? " : " + body : "")}";
        }

        private static string DescribeVideoElement(Element element)
        {
            var property = element.GetType().GetProperty("VideoSource") ?? element.GetType().GetProperty("Source");
            var value = property?.GetValue(element);
            if (value is IEnumerable list && !(value is string))
                return "vidéos: " + string.Join(", ", list.Cast<object>().Select(o => System.IO.Path.GetFileName(o?.ToString())));
            return value == null ? "rien" : "source " + value;
        }

        private static string DescribeSource(WebViewSource source)
        {
            switch (source)
            {
                case UrlWebViewSource url:
                    return "page " + url.Url;
                case HtmlWebViewSource html:
                    return DescribePage(html.Html, html.BaseUrl);
                default:
                    return "page vide";
            }
        }

        public static bool HasTap(Element element)
        {
            return element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        private static string Tappable(View view) => HasTap(view) ? " (touchable)" : "";

        private static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                default:
                    return source == null ? "" : "image";
            }
        }

        private static string Masked(string text, bool password)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return password ? new string('•', text.Length) : text;
        }

        private static string OneLine(string text)
        {
            return text == null ? null : Regex.Replace(text, @"\s*[\r\n]+\s*", " ⏎ ").Trim();
        }
    }
}
