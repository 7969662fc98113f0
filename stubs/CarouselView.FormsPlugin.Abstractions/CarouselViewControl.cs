// Stand-in for the CarouselView.FormsPlugin package, which no registry serves: a carousel showing the item at its position, built from its item template.
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int SelectedPosition { get; set; }
    }

    /// <summary>
    /// Shows one item of ItemsSource, the one at Position; moving to another position raises
    /// PositionSelected.
    /// </summary>
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
                propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).ShowCurrentItem());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                propertyChanged: OnPositionChanged);

        private object _shownItem;

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// This property and the two tint colours below are plain properties that draw nothing in
        /// this stub, whereas the plugin shows page indicators with them.
        /// </summary>
        public bool ShowIndicators { get; set; }

        public Color CurrentPageIndicatorTintColor { get; set; }

        public Color IndicatorsTintColor { get; set; }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= carousel.OnItemsChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += carousel.OnItemsChanged;
            carousel.ShowCurrentItem();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowCurrentItem();
        }

        private static void OnPositionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            carousel.ShowCurrentItem();
            carousel.PositionSelected?.Invoke(carousel, new PositionSelectedEventArgs { SelectedPosition = (int)newValue });
        }

        /// <summary>
        /// Builds the view of the item at Position; nothing is shown when there is no such item.
        /// </summary>
        private void ShowCurrentItem()
        {
            // Only the item at Position gets a view in this stub, and the view is rebuilt when
            // that item changes, whereas the plugin lets the user swipe between the items' views.
            object item = null;
            var found = false;
            if (ItemsSource != null && Position >= 0)
            {
                var index = 0;
                foreach (var candidate in ItemsSource)
                {
                    if (index++ == Position)
                    {
                        item = candidate;
                        found = true;
                        break;
                    }
                }
            }
            if (found && item == _shownItem && Content != null)
                return;
            _shownItem = item;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            if (!found || template == null)
            {
                Content = null;
                return;
            }
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
                view.BindingContext = item;
            Content = view;
        }
    }

    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Number of items, counted by walking them when the sequence is not a collection.
        /// </summary>
        public static int GetCount(this IEnumerable source)
        {
            if (source is ICollection collection)
                return collection.Count;
            var count = 0;
            foreach (var item in source)
                count++;
            return count;
        }
    }
}
