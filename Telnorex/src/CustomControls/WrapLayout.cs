using System;
using Xamarin.Forms;

namespace Telnorex.CustomControls
{
    /// <summary>
    /// Lays its children one after the other in the direction of Orientation and starts a new
    /// row (or column) when the next child no longer fits. Spacing separates the children and the
    /// rows.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(WrapLayout), StackOrientation.Horizontal,
                propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

        public static readonly BindableProperty SpacingProperty =
            BindableProperty.Create(nameof(Spacing), typeof(double), typeof(WrapLayout), 6.0,
                propertyChanged: (bindable, oldValue, newValue) => ((WrapLayout)bindable).InvalidateLayout());

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = Arrange(widthConstraint, heightConstraint, null);
            return new SizeRequest(size, size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(width, height, (child, bounds) =>
                LayoutChildIntoBoundingRegion(child, new Rectangle(x + bounds.X, y + bounds.Y, bounds.Width, bounds.Height)));
        }

        /// <summary>
        /// Places the visible children within the given extent and returns the size used; place
        /// receives each child with its bounds, or is null when only measuring.
        /// </summary>
        private Size Arrange(double widthConstraint, double heightConstraint, Action<View, Rectangle> place)
        {
            var horizontal = Orientation == StackOrientation.Horizontal;
            // The extent along which the children follow each other before wrapping.
            var lineLimit = horizontal ? widthConstraint : heightConstraint;
            double along = 0, across = 0, lineThickness = 0, usedAlong = 0;

            foreach (var child in Children)
            {
                if (!child.IsVisible)
                    continue;

                var request = child.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                var childAlong = horizontal ? request.Width : request.Height;
                var childAcross = horizontal ? request.Height : request.Width;

                if (along > 0 && along + childAlong > lineLimit)
                {
                    across += lineThickness + Spacing;
                    along = 0;
                    lineThickness = 0;
                }

                place?.Invoke(child, horizontal
                    ? new Rectangle(along, across, childAlong, childAcross)
                    : new Rectangle(across, along, childAcross, childAlong));

                along += childAlong;
                usedAlong = Math.Max(usedAlong, along);
                along += Spacing;
                lineThickness = Math.Max(lineThickness, childAcross);
            }

            var usedAcross = across + lineThickness;
            return horizontal ? new Size(usedAlong, usedAcross) : new Size(usedAcross, usedAlong);
        }
    }
}
