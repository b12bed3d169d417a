// Stand-in for the DockingManager of the Xceed.Wpf.AvalonDock library. It shows its LayoutRoot
// as plain controls: panels and pane groups as grids with splitters, every pane as a tab control
// with one tab per visible content. Whenever the layout changes it builds this view anew.
// Document tabs have a close button that raises DocumentClosing and, unless it is cancelled,
// takes the document out of its pane. Nothing can be dragged, floated or auto-hidden.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    public class DocumentClosingEventArgs : CancelEventArgs
    {
    }

    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private LayoutRoot layout;
        private readonly List<TabItem> tabs = new List<TabItem>();
        private bool building;

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public LayoutRoot Layout
        {
            get { return layout; }
            set
            {
                if (layout != null)
                {
                    layout.Changed -= BuildView;
                    layout.ContentSelected -= SelectTab;
                }
                layout = value;
                if (layout != null)
                {
                    layout.Changed += BuildView;
                    layout.ContentSelected += SelectTab;
                }
                BuildView();
            }
        }

        private void BuildView()
        {
            building = true;
            // The contents are taken out of the old tabs so that the new ones can hold them.
            foreach (TabItem tab in tabs) tab.Content = null;
            tabs.Clear();
            LayoutPanel panel = layout == null ? null : layout.RootPanel;
            Content = panel == null || panel.IsEmpty ? null : panel.CreateView(this);
            building = false;
        }

        /// <summary>
        /// Lays the items side by side (or one above the other) with a splitter between two
        /// neighbours, each sized by its DockWidth (DockHeight), unless it is alone. Moving a
        /// splitter stores the new sizes back in the items.
        /// </summary>
        internal UIElement CreateGroupView(IList<LayoutPositionableElement> items, Orientation orientation)
        {
            bool horizontal = orientation == Orientation.Horizontal;
            Grid grid = new Grid();
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                {
                    GridSplitter splitter = new GridSplitter
                    {
                        ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };
                    AddCell(grid, splitter, horizontal, new GridLength(4), 0);
                    splitter.DragCompleted += (s, e) =>
                    {
                        for (int j = 0; j < items.Count; j++)
                        {
                            if (horizontal) items[j].dockWidth = grid.ColumnDefinitions[2 * j].Width;
                            else items[j].dockHeight = grid.RowDefinitions[2 * j].Height;
                        }
                    };
                }
                LayoutPositionableElement item = items[i];
                GridLength size = items.Count == 1 ? new GridLength(1, GridUnitType.Star) : horizontal ? item.DockWidth : item.DockHeight;
                AddCell(grid, item.CreateView(this), horizontal, size, horizontal ? item.DockMinWidth : item.DockMinHeight);
            }
            return grid;
        }

        private static void AddCell(Grid grid, UIElement view, bool horizontal, GridLength size, double minSize)
        {
            if (horizontal)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size, MinWidth = minSize });
                Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
            }
            else
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = size, MinHeight = minSize });
                Grid.SetRow(view, grid.RowDefinitions.Count - 1);
            }
            grid.Children.Add(view);
        }

        /// <summary>
        /// One tab per content; the selected content's tab is selected, else the first one.
        /// Choosing a tab makes its content the active one.
        /// </summary>
        internal UIElement CreatePaneView(IEnumerable<LayoutContent> contents)
        {
            TabControl tabControl = new TabControl();
            foreach (LayoutContent content in contents)
            {
                TabItem tab = new TabItem { Header = CreateHeader(content), Content = content.Content, Tag = content };
                tabs.Add(tab);
                tabControl.Items.Add(tab);
                if (content.IsSelected) tabControl.SelectedItem = tab;
            }
            if (tabControl.SelectedIndex < 0 && tabControl.Items.Count > 0) tabControl.SelectedIndex = 0;
            tabControl.SelectionChanged += (s, e) =>
            {
                // SelectionChanged also bubbles up from lists and grids inside the tabs.
                if (building || e.OriginalSource != tabControl) return;
                TabItem tab = tabControl.SelectedItem as TabItem;
                if (tab != null) ((LayoutContent)tab.Tag).IsActive = true;
            };
            return tabControl;
        }

        private object CreateHeader(LayoutContent content)
        {
            TextBlock title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = content });
            LayoutDocument document = content as LayoutDocument;
            if (document == null) return title;

            Button close = new Button { Content = "×", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(3, 0, 3, 0) };
            close.Click += (s, e) => CloseDocument(document);
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(title);
            header.Children.Add(close);
            return header;
        }

        private void CloseDocument(LayoutDocument document)
        {
            DocumentClosingEventArgs args = new DocumentClosingEventArgs();
            if (DocumentClosing != null) DocumentClosing(this, args);
            if (args.Cancel) return;
            LayoutDocumentPane pane = document.Parent as LayoutDocumentPane;
            if (pane != null) pane.Children.Remove(document);
        }

        private void SelectTab(LayoutContent content)
        {
            TabItem tab = tabs.FirstOrDefault(t => t.Tag == content);
            if (tab != null) tab.IsSelected = true;
        }
    }
}
