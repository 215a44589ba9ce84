/*
 * Fetches the demo scene list from the API and shows each entry in its own frame, which hosts a
 * DemoSceneItem page and is added to PanelItem. Loading starts when the page's Loaded event fires.
 * Each frame's own Loaded handler then gives the matching DemoSceneItemInfo to the hosted page as
 * its DataContext.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace RMLauncher.Pages.Navigation;

public partial class DemoScene : Page
{
    public DemoScene()
    {
        InitializeComponent();
        this.Loaded += DemoScene_Loaded;
    }

    private void DemoScene_Loaded(object sender, RoutedEventArgs e)
    {
        GetDemo();
    }

    private async void GetDemo()
    {
        var items = await Tools.ApiHelper.GetAsync<List<DemoSceneItemInfo>>("api/dt_launcher/get_demo_scenes?t=" + Tools.ApiHelper.Timestamp());
        // A null result adds no frames and leaves the panel as it was.
        if (items is null)
        {
            return;
        }
        foreach (var item in items)
        {
            var newFrame = NewDemoSceneItem();
            // Each lambda captures its own item, because a foreach variable is new on every
            // iteration. DataContext is set only if the frame's content is already a DemoSceneItem
            // when the frame loads.
            newFrame.Loaded += (object s, RoutedEventArgs e) =>
            {
                if (s is Frame f)
                {
                    if (f.Content is DemoSceneItem page)
                    {
                        page.DataContext = item;
                    }
                }
            };
        }
    }

    public Frame NewDemoSceneItem(Frame? pos = null)
    {
        Frame newFrame = new Frame
        {
            Source = new Uri("Pages/Navigation/DemoSceneItem.xaml", UriKind.Relative),
            Margin = new Thickness(5, 5, 5, 5),
            Width = 284,
            Height = 140,
            BorderThickness = new Thickness(0)
        };
        if (pos != null)
        {
            // Puts the new frame right after pos, so a caller can place an item next to an
            // existing one instead of at the end.
            PanelItem.Children.Insert(PanelItem.Children.IndexOf(pos) + 1, newFrame);
        }
        else
        {
            PanelItem.Children.Add(newFrame);
        }
        return newFrame;
    }
}
