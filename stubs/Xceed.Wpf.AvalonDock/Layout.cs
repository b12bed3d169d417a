// Stand-in for the layout model of the Xceed.Wpf.AvalonDock library (namespace
// Xceed.Wpf.AvalonDock.Layout): a tree of panels, pane groups, panes and contents that keeps
// what the program sets. Any change to the tree, to a content or to a size tells the
// DockingManager showing the root to build its view anew.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Every element finds its root by following Parent links, which the child collections and
    /// RootPanel set and clear. Changes and selections are reported only through that root, so a
    /// subtree that is not attached to a LayoutRoot reports nothing.
    /// </summary>
    public abstract class LayoutElement
    {
        internal LayoutElement Parent { get; set; }

        internal LayoutRoot Root
        {
            get
            {
                LayoutElement e = this;
                while (e.Parent != null) e = e.Parent;
                return e as LayoutRoot;
            }
        }

        internal virtual IEnumerable<LayoutElement> ChildElements
        {
            get { return Enumerable.Empty<LayoutElement>(); }
        }

        internal void RaiseChanged()
        {
            LayoutRoot root = Root;
            if (root != null) root.RaiseLayoutChanged();
        }
    }

    /// <summary>
    /// Children of a panel, group or pane: adding or removing one re-parents it and updates the view.
    /// </summary>
    public class LayoutElementCollection<T> : Collection<T> where T : LayoutElement
    {
        private readonly LayoutElement owner;

        internal LayoutElementCollection(LayoutElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.Parent = owner;
            owner.RaiseChanged();
        }

        protected override void SetItem(int index, T item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = owner;
            owner.RaiseChanged();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
            owner.RaiseChanged();
        }

        protected override void ClearItems()
        {
            foreach (T item in this) item.Parent = null;
            base.ClearItems();
            owner.RaiseChanged();
        }
    }

    [ContentProperty("RootPanel")]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel rootPanel;

        internal LayoutContent ActiveContent;

        internal event Action Changed;

        internal event Action<LayoutContent> ContentSelected;

        public LayoutPanel RootPanel
        {
            get { return rootPanel; }
            set
            {
                if (rootPanel != null) rootPanel.Parent = null;
                rootPanel = value;
                if (rootPanel != null) rootPanel.Parent = this;
                RaiseChanged();
            }
        }

        internal void RaiseLayoutChanged()
        {
            if (Changed != null) Changed();
        }

        internal void RaiseContentSelected(LayoutContent content)
        {
            if (ContentSelected != null) ContentSelected(content);
        }
    }

    /// <summary>
    /// A panel, pane group or pane: its size where it sits in its parent.
    /// </summary>
    public abstract class LayoutPositionableElement : LayoutElement
    {
        internal GridLength dockWidth = new GridLength(1, GridUnitType.Star);
        internal GridLength dockHeight = new GridLength(1, GridUnitType.Star);

        public GridLength DockWidth
        {
            get { return dockWidth; }
            set { dockWidth = value; RaiseChanged(); }
        }

        public GridLength DockHeight
        {
            get { return dockHeight; }
            set { dockHeight = value; RaiseChanged(); }
        }

        public double DockMinWidth { get; set; }

        public double DockMinHeight { get; set; }

        /// <summary>
        /// True when there is nothing to show; such an element takes no room.
        /// </summary>
        internal abstract bool IsEmpty { get; }

        internal abstract UIElement CreateView(DockingManager manager);
    }

    [ContentProperty("Children")]
    public abstract class LayoutGroup<T> : LayoutPositionableElement where T : LayoutElement
    {
        protected LayoutGroup()
        {
            Children = new LayoutElementCollection<T>(this);
        }

        public LayoutElementCollection<T> Children { get; private set; }

        internal override IEnumerable<LayoutElement> ChildElements
        {
            get { return Children; }
        }
    }

    public abstract class LayoutOrientableGroup<T> : LayoutGroup<T> where T : LayoutPositionableElement
    {
        private Orientation orientation;

        public Orientation Orientation
        {
            get { return orientation; }
            set { orientation = value; RaiseChanged(); }
        }

        internal override bool IsEmpty
        {
            get { return Children.All(c => c.IsEmpty); }
        }

        internal override UIElement CreateView(DockingManager manager)
        {
            return manager.CreateGroupView(Children.Where(c => !c.IsEmpty).Cast<LayoutPositionableElement>().ToList(), Orientation);
        }
    }

    public class LayoutPanel : LayoutOrientableGroup<LayoutPositionableElement>
    {
    }

    public class LayoutDocumentPaneGroup : LayoutOrientableGroup<LayoutDocumentPane>
    {
    }

    public class LayoutAnchorablePaneGroup : LayoutOrientableGroup<LayoutAnchorablePane>
    {
    }

    public abstract class LayoutPane<T> : LayoutGroup<T> where T : LayoutContent
    {
        internal override bool IsEmpty
        {
            get { return !Children.Any(c => c.IsVisible); }
        }

        internal override UIElement CreateView(DockingManager manager)
        {
            return manager.CreatePaneView(Children.Where(c => c.IsVisible).Cast<LayoutContent>());
        }
    }

    public class LayoutDocumentPane : LayoutPane<LayoutContent>
    {
    }

    public class LayoutAnchorablePane : LayoutPane<LayoutAnchorable>
    {
    }

    [ContentProperty("Content")]
    public abstract class LayoutContent : LayoutElement, INotifyPropertyChanged
    {
        private string title;
        private object content;
        private bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Title"));
            }
        }

        public object Content
        {
            get { return content; }
            set { content = value; RaiseChanged(); }
        }

        /// <summary>
        /// The content shown in its pane; selecting one unselects the others of the pane.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                if (!value) return;
                if (Parent != null)
                    foreach (LayoutContent other in Parent.ChildElements.OfType<LayoutContent>())
                        if (other != this) other.isSelected = false;
                LayoutRoot root = Root;
                if (root != null) root.RaiseContentSelected(this);
            }
        }

        /// <summary>
        /// At most one content of a root is active; making one active also selects it.
        /// </summary>
        public bool IsActive
        {
            get
            {
                LayoutRoot root = Root;
                return root != null && root.ActiveContent == this;
            }
            set
            {
                LayoutRoot root = Root;
                if (value)
                {
                    if (root != null) root.ActiveContent = this;
                    IsSelected = true;
                }
                else if (root != null && root.ActiveContent == this) root.ActiveContent = null;
            }
        }

        /// <summary>
        /// True while the content is in a pane (and not hidden).
        /// </summary>
        public virtual bool IsVisible
        {
            get { return Parent != null; }
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    /// <summary>
    /// A hidden anchorable stays in its pane without a tab until Show(). There is no auto-hide
    /// area: ToggleAutoHide only flips IsAutoHidden.
    /// </summary>
    public class LayoutAnchorable : LayoutContent
    {
        private bool isHidden;

        public LayoutAnchorable()
        {
            CanHide = true;
        }

        public bool CanHide { get; set; }

        public bool IsHidden
        {
            get { return isHidden; }
        }

        public bool IsAutoHidden { get; private set; }

        public override bool IsVisible
        {
            get { return base.IsVisible && !isHidden; }
        }

        /// <summary>
        /// The cancelable argument is ignored here, and no Hiding event is raised. In AvalonDock, a
        /// cancelable hide first raises Hiding, and a handler there can cancel it.
        /// </summary>
        public void Hide(bool cancelable)
        {
            isHidden = true;
            RaiseChanged();
        }

        public void Show()
        {
            isHidden = false;
            RaiseChanged();
        }

        public void ToggleAutoHide()
        {
            IsAutoHidden = !IsAutoHidden;
        }
    }
}
