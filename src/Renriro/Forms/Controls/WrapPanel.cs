/*
 * Arranges visible children in rows that wrap when the next child would pass the available width,
 * or, in vertical orientation, in columns that wrap at the available height. ComputeLayout turns
 * the children into ItemsGroup objects, one per row or column, each holding its children's
 * rectangles measured from the panel's origin; as each group closes, its items are aligned across
 * the group by the cross-axis content alignment. OnMeasure turns the groups into a requested size,
 * and LayoutChildren recomputes the same groups, shifts each whole group by the main-axis content
 * alignment and hands the rectangles to the visible children in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Renriro.Forms.Controls
{
    [ContentProperty("Children")]
    public class WrapPanel : Layout<View>
    {
        /// <summary>
        /// One row in horizontal mode or one column in vertical mode. Horizontal layout sets Top
        /// and leaves Left at 0; vertical layout sets Left and leaves Top at 0. Width and Height
        /// are the group's extent without trailing spacing, and Regions holds one rectangle per
        /// visible child, in child order.
        /// </summary>
        private class ItemsGroup
        {
            public double Left;
            public double Top;
            public double Height;
            public double Width;
            public List<Rectangle> Regions = new List<Rectangle>();
        }

        /// <summary>
        /// NaN (and any infinite value) means each child is measured; a finite value replaces the
        /// measured height of every child.
        /// </summary>
        public static readonly BindableProperty ItemHeightProperty =
            BindableProperty.Create("ItemHeight", typeof(double), typeof(WrapPanel), double.NaN, propertyChanged: OnItemHeightPropertyChanged);

        public static readonly BindableProperty ItemWidthProperty =
            BindableProperty.Create("ItemWidth", typeof(double), typeof(WrapPanel), double.NaN, propertyChanged: OnItemWidthPropertyChanged);

        /// <summary>
        /// Horizontal fills rows left to right and wraps downward; Vertical fills columns top to
        /// bottom and wraps to the right.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(WrapPanel), StackOrientation.Horizontal, propertyChanged: OnOrientationPropertyChanged);

        /// <summary>
        /// The same gap is used between items inside a group and between neighbouring groups.
        /// </summary>
        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create("ItemSpacing", typeof(double), typeof(WrapPanel), 0.0, propertyChanged: OnItemSpacingPropertyChanged);

        /// <summary>
        /// Each alignment works on one axis: along the main axis it shifts whole groups inside the
        /// panel in LayoutChildren, and across it positions items inside their group. Here,
        /// horizontal alignment moves rows in horizontal mode and items inside columns in vertical
        /// mode.
        /// </summary>
        public static readonly BindableProperty HorizontalContentAlignmentProperty = BindableProperty.Create<WrapPanel, LayoutAlignment>(p => p.HorizontalContentAlignment, LayoutAlignment.Start, propertyChanged: OnContentAlignmentPropertyChanged);
        public static readonly BindableProperty VerticalContentAlignmentProperty = BindableProperty.Create<WrapPanel, LayoutAlignment>(p => p.VerticalContentAlignment, LayoutAlignment.Start, propertyChanged: OnContentAlignmentPropertyChanged);

        /// <summary>
        /// 外部控件发生变化，自己变化
        /// </summary>
        private static void OnItemHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var self = (WrapPanel)bindable;
            // Item size feeds into where rows wrap, so the requested size can change and a full
            // remeasure is needed.
            self.InvalidateMeasure();
        }
        private static void OnItemWidthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var self = (WrapPanel)bindable;
            self.InvalidateMeasure();
        }
        private static void OnItemSpacingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var self = (WrapPanel)bindable;
            self.InvalidateMeasure();
        }
        private static void OnOrientationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var self = (WrapPanel)bindable;
            self.InvalidateMeasure();
        }
        private static void OnContentAlignmentPropertyChanged(BindableObject bindable, LayoutAlignment oldValue, LayoutAlignment newValue)
        {
            var self = (WrapPanel)bindable;
            // The size stays the same, so the children are laid out again at once.
            self.InvalidateLayout();
        }

        /// <summary>
        /// Measure and layout both come through here, so the requested size and the final placement
        /// follow the same wrapping rules; invisible children get no region.
        /// </summary>
        private List<ItemsGroup> ComputeLayout(double widthConstraint, double heightConstraint)
        {
            if (Orientation == StackOrientation.Horizontal)
                return ComputeHorizontalLayout(widthConstraint, heightConstraint);
            else
                return ComputeVerticalLayout(widthConstraint, heightConstraint);
        }

        /// <summary>
        /// 调整行内元素的位置
        /// </summary>
        /// <param name="group">必须传引用</param>
        private void AdjustLayoutRowItemsAlignment(ItemsGroup group)
        {
            // Regions already start at the row's top, which is what Start means, so there is
            // nothing to move.
            if (VerticalContentAlignment == LayoutAlignment.Start)
                return;

            for (int i = 0; i < group.Regions.Count; i++)
            {
                var region = group.Regions[i];
                var offsetY = 0.0;
                // Example with a row 40 high and a 20-high item: Center gives offsetY 10, End
                // gives 20, and Fill keeps Top and stretches the height to 40.
                var height = region.Height;
                if (VerticalContentAlignment == LayoutAlignment.Fill)
                    height = group.Height;
                else if (VerticalContentAlignment == LayoutAlignment.Center)
                    offsetY = (group.Height - region.Height) / 2.0;
                else
                    offsetY = group.Height - region.Height;
                region.Top += offsetY;
                region.Height = height;
                // Rectangle is a struct, so the changed copy must be written back or the list
                // keeps the old value.
                group.Regions[i] = region;
            }
        }

        /// <summary>
        /// 调整列内的元素的位置
        /// </summary>
        private void AdjustLayoutColumnItemsAlignment(ItemsGroup group)
        {
            // Regions already start at the column's left edge, which is Start, so nothing changes.
            if (HorizontalContentAlignment == LayoutAlignment.Start)
                return;

            for (int i = 0; i < group.Regions.Count; i++)
            {
                var region = group.Regions[i];
                var offsetX = 0.0;
                // Example with a column 100 wide and a 60-wide item: Center gives offsetX 20, End
                // gives 40, Fill stretches the width to 100.
                var width = region.Width;
                if (HorizontalContentAlignment == LayoutAlignment.Fill)
                    width = group.Width;
                else if (HorizontalContentAlignment == LayoutAlignment.Center)
                    offsetX = (group.Width - region.Width) / 2.0;
                else
                    offsetX = group.Width - region.Width;
                region.Left += offsetX;
                region.Width = width;
                group.Regions[i] = region;
            }
        }

        /// <summary>
        /// Walks the children once, placing each visible child after the previous one in the
        /// current row and starting a new row when it would pass widthConstraint. A row is closed
        /// (Top, Width, Height and cross-axis alignment) either when the next child starts a new
        /// row or when the last visible child has been placed.
        /// </summary>
        private List<ItemsGroup> ComputeHorizontalLayout(double widthConstraint, double heightConstraint)
        {
            double currentLeft = 0.0;
            double currentTop = 0.0;
            int currentIndex = 0;
            double currentRowHeight = 0.0;

            int childIndex = 0;
            // Counted up front so the loop can tell when it reaches the last visible child and
            // close that row inside the loop.
            int visibleCount = Children.Count(c => c.IsVisible);

            var groups = new List<ItemsGroup>();
            ItemsGroup currentGroup = null;
            foreach (var child in Children)
            {
                if (child.IsVisible)
                {
                    double width = 0;
                    double height = 0;
                    var heightCached = !double.IsNaN(ItemHeight) && !double.IsInfinity(ItemHeight);
                    var widthCached = !double.IsNaN(ItemWidth) && !double.IsInfinity(ItemWidth);
                    // Measuring is skipped only when both ItemHeight and ItemWidth are finite; if
                    // only one is set, the child is still measured and the other dimension comes
                    // from its request.
                    if (!(heightCached && widthCached))
                    {
                        // Infinite constraints give the child's natural size, not limited by the
                        // panel, so a child wider than the panel keeps its full width.
                        var childRequest = child.Measure(double.PositiveInfinity, double.PositiveInfinity);
                        width = childRequest.Request.Width;
                        height = childRequest.Request.Height;
                    }

                    if (heightCached)
                        height = ItemHeight;
                    if (widthCached)
                        width = ItemWidth;

                    var newRight = currentLeft + width;
                    // currentLeft already includes the spacing after the previous item, so
                    // newRight is the right edge this child would have. currentIndex == 0 lets an
                    // empty row take any child, so a child wider than the constraint still gets
                    // its own row. Example with width 100, spacing 10 and widths 40, 40, 30: the
                    // second item ends at 90 and fits, and the third would end at 130 and wraps.
                    if (newRight <= widthConstraint || currentIndex == 0)
                    {
                        // Null only before the first visible child, which opens the first row
                        // here.
                        if (currentGroup == null)
                        {
                            currentGroup = new ItemsGroup();
                            groups.Add(currentGroup);
                        }

                        currentGroup.Regions.Add(new Rectangle(currentLeft, currentTop, width, height));
                        currentLeft = newRight + ItemSpacing;
                        // The row's height is its tallest item, used both for cross-axis alignment
                        // and for where the next row starts.
                        currentRowHeight = Math.Max(currentRowHeight, height);
                        currentIndex++;
                    }
                    else
                    {
                        currentGroup.Top = currentTop;
                        // currentLeft sits one spacing past the last item's right edge, so
                        // subtracting the spacing gives the row's true width.
                        currentGroup.Width = currentLeft - ItemSpacing;
                        currentGroup.Height = currentRowHeight;
                        // Alignment waits until here because the row's final height is known only
                        // once no further item can join it.
                        AdjustLayoutRowItemsAlignment(currentGroup);

                        currentLeft = 0.0;
                        currentIndex = 0;
                        // The next row starts below the tallest item of this one plus one spacing.
                        currentTop = currentTop + currentRowHeight + ItemSpacing;


                        currentGroup = new ItemsGroup();
                        groups.Add(currentGroup);
                        currentGroup.Regions.Add(new Rectangle(currentLeft, currentTop, width, height));
                        // The child that did not fit becomes the first item of the new row at left
                        // 0, so the row state restarts from its size alone.
                        currentLeft = width + ItemSpacing;
                        currentRowHeight = height;
                        currentIndex++;
                    }

                    // The last visible child closes its row here, whichever row it went to.
                    // Taking the spacing off currentLeft leaves out the trailing spacing.
                    if (childIndex >= visibleCount - 1)
                    {
                        currentGroup.Top = currentTop;
                        currentGroup.Width = currentLeft - ItemSpacing;
                        currentGroup.Height = currentRowHeight;
                        AdjustLayoutRowItemsAlignment(currentGroup);
                    }


                    ++childIndex;
                }
            }

            // Empty when no child is visible, which OnMeasure turns into a zero request.
            return groups;
        }

        /// <summary>
        /// Mirror of the horizontal layout with the axes swapped: items stack downward, wrap when
        /// the next one would pass heightConstraint, and each column records Left, its height
        /// without trailing spacing, and its widest item as Width.
        /// </summary>
        private List<ItemsGroup> ComputeVerticalLayout(double widthConstraint, double heightConstraint)
        {
            double currentLeft = 0.0;
            double currentTop = 0.0;
            int currentIndex = 0;
            double currentColumnWidth = 0.0;

            int childIndex = 0;
            int visibleCount = Children.Count(c => c.IsVisible);

            var groups = new List<ItemsGroup>();
            ItemsGroup currentGroup = null;
            foreach (var child in Children)
            {
                if (child.IsVisible)
                {
                    double width = 0;
                    double height = 0;
                    var heightCached = !double.IsNaN(ItemHeight) && !double.IsInfinity(ItemHeight);
                    var widthCached = !double.IsNaN(ItemWidth) && !double.IsInfinity(ItemWidth);
                    if (!(heightCached && widthCached))
                    {
                        var childRequest = child.Measure(double.PositiveInfinity, double.PositiveInfinity);
                        width = childRequest.Request.Width;
                        height = childRequest.Request.Height;
                    }

                    if (heightCached)
                        height = ItemHeight;
                    if (widthCached)
                        width = ItemWidth;

                    var newBottom = currentTop + height;
                    // Example with height 100, spacing 10 and heights 40, 40, 30: the second item
                    // ends at 90 and fits, and the third would end at 130 and starts a new column.
                    if (newBottom <= heightConstraint || currentIndex == 0)
                    {
                        if (currentGroup == null)
                        {
                            currentGroup = new ItemsGroup();
                            groups.Add(currentGroup);
                        }

                        currentGroup.Regions.Add(new Rectangle(currentLeft, currentTop, width, height));
                        currentTop = newBottom + ItemSpacing;
                        currentColumnWidth = Math.Max(currentColumnWidth, width);
                        currentIndex++;
                    }
                    else
                    {
                        currentGroup.Left = currentLeft;
                        currentGroup.Height = currentTop - ItemSpacing;
                        currentGroup.Width = currentColumnWidth;
                        AdjustLayoutColumnItemsAlignment(currentGroup);

                        currentTop = 0.0;
                        currentIndex = 0;
                        // The next column starts to the right of the widest item in this one plus
                        // one spacing.
                        currentLeft = currentLeft + currentColumnWidth + ItemSpacing;

                        currentGroup = new ItemsGroup();
                        groups.Add(currentGroup);
                        currentGroup.Regions.Add(new Rectangle(currentLeft, currentTop, width, height));
                        currentTop = height + ItemSpacing;
                        currentColumnWidth = width;
                        currentIndex++;
                    }

                    // The last visible child closes its column here, whichever column it went to.
                    if (childIndex >= visibleCount - 1)
                    {
                        currentGroup.Left = currentLeft;
                        currentGroup.Height = currentTop - ItemSpacing;
                        currentGroup.Width = currentColumnWidth;
                        AdjustLayoutColumnItemsAlignment(currentGroup);
                    }


                    ++childIndex;
                }
            }

            return groups;
        }

        /// <summary>
        /// Runs the same group computation with the final size, then places children; regions are
        /// relative to the panel's origin and only the group offset is added.
        /// </summary>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var itemsGroup = ComputeLayout(width, height);
            int currentIndex = 0;
            foreach (var group in itemsGroup)
            {
                // Example with width 300 and a row 200 wide: Center gives offsetX 50 and End gives
                // 100. Fill is treated like Center, because a group's width cannot be stretched
                // here.
                var offsetX = 0.0;
                var offsetY = 0.0;
                if (Orientation == StackOrientation.Horizontal)
                {
                    if (HorizontalContentAlignment == LayoutAlignment.Center ||
                        HorizontalContentAlignment == LayoutAlignment.Fill)
                        offsetX = (width - group.Width) / 2.0;
                    else if (HorizontalContentAlignment == LayoutAlignment.End)
                        offsetX = width - group.Width;
                }
                else
                {
                    if (VerticalContentAlignment == LayoutAlignment.Center ||
                        VerticalContentAlignment == LayoutAlignment.Fill)
                        offsetY = (height - group.Height) / 2.0;
                    else if (VerticalContentAlignment == LayoutAlignment.End)
                        offsetY = height - group.Height;
                }

                foreach (var region in group.Regions)
                {
                    // Regions were made for visible children in Children order, so skipping
                    // invisible ones here pairs the n-th region with the n-th visible child.
                    while (!Children[currentIndex].IsVisible)
                        currentIndex++;
                    var element = Children[currentIndex];
                    currentIndex++;

                    var bounds = region;
                    bounds.Left += offsetX;
                    bounds.Top += offsetY;
                    // Hands the final rectangle to the base Layout helper, which positions the
                    // child within it.
                    LayoutChildIntoBoundingRegion(element, bounds);
                }
            }
        }

        /// <summary>
        /// Requests the extent of all groups and always reports a minimum size of 0 by 0.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var sizeOfElements = 0.0;
            var minimumHeight = 0.0;
            var longestLength = 0.0;
            var minimumWidth = 0.0;

            var itemsGroup = ComputeLayout(widthConstraint, heightConstraint);
            if (itemsGroup.Count > 0)
            {
                // A single row's height is the whole height. With more rows it runs from the first
                // row's top to the last row's bottom, e.g. rows at top 0 (height 40) and top 50
                // (height 30) give 80.
                if (itemsGroup.Count == 1)
                    sizeOfElements = itemsGroup[0].Height;
                else if (itemsGroup.Count > 1)
                {
                    var minGroup = itemsGroup.First();
                    var maxGroup = itemsGroup.Last();
                    sizeOfElements = maxGroup.Top + maxGroup.Height - minGroup.Top;
                }
                // In horizontal mode the width is the widest row; vertical mode replaces both
                // values below.
                longestLength = itemsGroup.Max(g => g.Width);
                // Vertical groups are columns, so the axes swap: the width spans from the first
                // column's left to the last column's right, and the height is the tallest column.
                if (Orientation == StackOrientation.Vertical)
                {
                    // Example with columns at left 0 (width 60) and left 70 (width 50): the
                    // requested width is 120.
                    longestLength = itemsGroup.Last().Left + itemsGroup.Last().Width - itemsGroup.First().Left;
                    sizeOfElements = itemsGroup.Max(g => g.Height);
                }
            }
            return new SizeRequest(new Size(longestLength, sizeOfElements),
                new Size(minimumWidth, minimumHeight));

        }

        /// <summary>
        /// Changing it remeasures the panel, because groups switch between rows and columns.
        /// </summary>
        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double ItemSpacing
        {
            get { return (double)GetValue(ItemSpacingProperty); }
            set { SetValue(ItemSpacingProperty, value); }
        }

        /// <summary>
        /// Finite values skip measuring that dimension for every child; see the property
        /// registration for the NaN default.
        /// </summary>
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        /// <summary>
        /// In horizontal mode it aligns items inside each row; in vertical mode it shifts whole
        /// columns inside the panel.
        /// </summary>
        public LayoutAlignment VerticalContentAlignment
        {
            get { return (LayoutAlignment)GetValue(VerticalContentAlignmentProperty); }
            set { SetValue(VerticalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// In horizontal mode it shifts whole rows inside the panel; in vertical mode it aligns
        /// items inside each column.
        /// </summary>
        public LayoutAlignment HorizontalContentAlignment
        {
            get { return (LayoutAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }
    }
}
